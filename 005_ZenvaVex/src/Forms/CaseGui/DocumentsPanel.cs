using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library;
using ZenvaVex.Commands;
using ZenvaVex.Controls;
using ZenvaVex.GridControls;
using ZenvaVex.Properties;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.CaseGui
{
	/// <summary>
	/// Wizard page for the case's document folder: pick the folder, list its files, search, and
	/// create, open or delete letters.
	/// </summary>
	internal class DocumentsPanel : CaseWizardPanel
	{

		#region Gui-Nodes
		private FlatTextBox _textOutputFolder;
		private FilesFolderGrid _gridFiles;
		private Button _buttonNewDocument;
		private ContextMenu _menuNewDocument;
		private Case _loadedCase;
		private SearchBox _searchDocument;
		#endregion

		/// <summary>
		/// Starting at midnight today means the first paint is very likely more than 60 seconds
		/// later, so the grid loads then.
		/// </summary>
		private DateTime _lastRefresh = DateTime.Today;

		public DocumentsPanel() : base()
		{
			Paint += (sender, e) =>
			{
				// The 60-second throttle in RefreshFolderGrid stops repeated paints from
				// requerying the folder each time.
				RefreshFolderGrid(); // this might be the first time that client shows since printing to folder
			};

			_enterKeyList = new EnterControlList();

			_buttonNewDocument = GuiMethods.CreateButton( "Nieuw document", 0, 0, _x200, Resources.add );
			_buttonNewDocument.Enabled = !MainForm.Instance.ReadOnlyMode;
			_buttonNewDocument.Click += OnButtonNewDocumentClick;
			Controls.Add( _buttonNewDocument );

			var buttonOpenDocument = GuiMethods.CreateButton( "Bestand openen", _buttonNewDocument.Right, 0, _x200, Resources.pencil );
			buttonOpenDocument.Click += OnOpenDocumentClicked;
			Controls.Add( buttonOpenDocument );

			var buttonDeleteDocument = GuiMethods.CreateButton( "Bestand verwijderen", buttonOpenDocument.Right, 0, _x200, Resources.delete );
			buttonDeleteDocument.Click += OnDeleteDocumentClicked;
			buttonDeleteDocument.Enabled = !MainForm.Instance.ReadOnlyMode;
			Controls.Add( buttonDeleteDocument );

			var buttonOpenInFilemanager = GuiMethods.CreateButton( "Map openen in Verkenner", buttonDeleteDocument.Right, 0, _x200, Resources.folder_open );
			buttonOpenInFilemanager.Click += OnOpenFolderClicked;
			Controls.Add( buttonOpenInFilemanager );

			CreateSearchBox(_buttonNewDocument.Bottom);

			_gridFiles = new FilesFolderGrid
			{
				Name = "FilesFolderGrid",
				Top = DpiAwareY(90),
				Left = 0,
				Width = ClientRectangle.Width,
				Height = ClientRectangle.Height - DpiAwareY(120)
			};
			_gridFiles.RowDoubleClicked += OnRowDoubleClicked;
			_gridFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add( _gridFiles );

			var rowBottom = _gridFiles.Bottom + _y5;

			// When the panel is too short for the bottom row, it grows so the folder row (25 high)
			// fits under the grid.
			if ( rowBottom + DpiAwareY( 25 ) > ClientRectangle.Bottom )
			{
				Height += rowBottom + DpiAwareY( 25 ) - ClientRectangle.Bottom;
			}

			var labelOutputFolder = GuiMethods.CreateLabel( "Documenten opslaan in map", 0, rowBottom );
			labelOutputFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

			Controls.Add( labelOutputFolder );

			var buttonSelectFolder = GuiMethods.CreateButton( "Bladeren ...", Width - DpiAwareX( 120 ), rowBottom, DpiAwareX( 120 ), Resources.folder_explore );
			buttonSelectFolder.Click += OnSelectFolderClick;
			buttonSelectFolder.Height = DpiAwareY( 22 );
			buttonSelectFolder.FlatAppearance.BorderSize = 0;
			buttonSelectFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.Add( buttonSelectFolder );

			_textOutputFolder = GuiMethods.CreateTextBox( labelOutputFolder.Right + _x5, rowBottom, buttonSelectFolder.Left - labelOutputFolder.Right - _x5, buttonSelectFolder.Height );
			_textOutputFolder.Leave += OnOutputFolderLeave;
			_textOutputFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add( _textOutputFolder );
		}

		private void OnButtonNewDocumentClick( object sender, EventArgs e )
		{
			_menuNewDocument = CaseCommands.PrepareMenuCreateLetter( _loadedCase, OnMenuNewDocumentClick, true );

			// we must write to the case, because we need the appropriate settings for the renaming of the new file
			_loadedCase.DocumentsFolder = _textOutputFolder.Text.Trim();

			// With no parties the menu is empty. With one party the letter is created right away.
			// With more, the user picks a client from the menu.
			switch ( _menuNewDocument.MenuItems.Count )
			{
				case 0:
					MessageBox.Show( "Dit dossier heeft geen relaties. U kunt alleen documenten maken voor dossiers met relaties." );
					break;
				case 1:
					// immediately create the document, no need to ask for which client, this is a straightforward letter
					ClientCommands.CreateLetter( (Client)_menuNewDocument.MenuItems[ 0 ].Tag, _loadedCase );
					break;
				default:
					_menuNewDocument.Show( _buttonNewDocument, new System.Drawing.Point( 0, 0 ) );
					break;
			}
		}

		// search components
		private void CreateSearchBox( int top )
		{
			_searchDocument = new SearchBox { Width = Width, Top = top, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, ButtonsPosition = ButtonsPosition.ButtonsPositionRight };
			_searchDocument.Clear += OnSearchClear;
			_searchDocument.Search += OnSearch;
			Controls.Add( _searchDocument );
		}

		private void OnSearch( object sender, SearchBox.SearchEventArgs e )
		{
			_gridFiles.Search( e.SearchString );
		}

		private void OnSearchClear( object sender, EventArgs e )
		{
			_gridFiles.ClearSearch();
		}

		// Called directly when created
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// Each time the form is activated, the grid is refreshed, throttled to once per 60
			// seconds.
			ParentForm.Activated += ( sender, e ) =>
			{
			  // A change in form tab, we don't need direct refresh, just refresh if it is first time after 60 second inactivity
			  RefreshFolderGrid();
			};
		}
		public override void WriteProperties( Case c )
		{
			c.DocumentsFolder = _textOutputFolder.Text.Trim();
		}

		public override void ReadProperties(Case c)
		{
			_textOutputFolder.Text = c.DocumentsFolder;
			_gridFiles.DirectoryName = c.DocumentsFolder;
			_loadedCase = c;
		}

		public override DataValidation ValidateUserInput()
		{
			var dv = new DataValidation();

			var directory = _textOutputFolder.Text.Trim();

			// An empty path is accepted. A path that does not exist gives only a warning, which
			// does not block the step.
			if ( !string.IsNullOrEmpty( directory ) && !Directory.Exists( directory ) )
			{
				dv.AddMessage( "Directory '" + directory + "' bestaat niet.", DataValidationEnumeration.Warning );
			}
			return dv;
		}

		private void OnMenuNewDocumentClick( object sender, EventArgs e )
		{
			var menuItem = sender as MenuItem;

			// must write to case, even when not saved. Settings are dependent on contents of folder to deduct most proper document number.
			// this setting may cause unexpected results when we should print to main directory, and not to a subfolder. For non-technical users
			// therefore, better display paths
			_loadedCase.DocumentsFolder = _textOutputFolder.Text.Trim();

			ClientCommands.CreateLetter( (Client)menuItem.Tag, _loadedCase );
		}


		private void OnSelectFolderClick( object sender, EventArgs e )
		{
			var directory = GuiMethods.SelectFolder( _textOutputFolder, FindForm() );
			if ( directory == null )
			{
				return;
			}

			_gridFiles.DirectoryName = directory;

			RefreshFolderGrid( true );
		}

		private void OnOutputFolderLeave( object sender, EventArgs e )
		{
			// regularize input, so user feels path is valid
			_textOutputFolder.Text = PathTools.ReplaceInvalidPathNameChars( _textOutputFolder.Text );
		}

		private void OnOpenDocumentClicked( object sender, EventArgs e )
		{
			OpenSelectedDocument();
		}

		private void OnRowDoubleClicked( object sender, GridClickedEventArgs e )
		{
			OpenSelectedDocument();
		}

		private void OpenSelectedDocument()
		{
			var rowId = _gridFiles.GetSelectedRowId();
			var fileinfo = _gridFiles.GetFileInfoObject( rowId );

			// When nothing is selected, or the row has no file info, nothing happens.
			if ( rowId == Guid.Empty || fileinfo == null )
			{
				return;
			}

			try
			{
				Process.Start( fileinfo.FullName );
			}
			catch(Win32Exception ex)
			{
				// Native error 1155 is shown with the shared Word error message. Every other code
				// shows the raw message.
				if (ex.NativeErrorCode == 1155)
				{
					Global.ShowWordErrorMessage();
				}
				else
				{
					MessageBox.Show(ex.Message + Environment.NewLine + "NativeErrorCode: " + ex.NativeErrorCode);
				}
			}
		}

		private void OnOpenFolderClicked( object sender, EventArgs e )
		{
			// must write to case, even when not saved. Settings are dependent on contents of folder to deduct most proper document number.
			// this setting may cause unexpected results when we should print to main directory, and not to a subfolder. For non-technical users
			// therefore, better display paths
			_loadedCase.DocumentsFolder = _textOutputFolder.Text;

			CaseCommands.OpenCaseFolderInExplorer( _loadedCase );
		}

		private void OnDeleteDocumentClicked( object sender, EventArgs e )
		{
			DeleteSelectedDocument();
		}

		private void DeleteSelectedDocument()
		{
			var rowId = _gridFiles.GetSelectedRowId();

			if ( rowId == Guid.Empty )
			{
				return;
			}

			var fileInfo = _gridFiles.GetFileInfoObject( rowId );

			if ( fileInfo == null )
			{
				return;
			}

			// The default button is No, because the file is deleted permanently and does not go to
			// the Recycle Bin.
			var response = MessageBox.Show( "Weet u zeker dat u bestand '" + fileInfo.FullName + "' definitief wilt verwijderen?" + Environment.NewLine +
			                                "Het bestand wordt niet verplaatst naar de Prullenbak, deze actie is derhalve niet ongedaan te maken.",
				"Bestand verwijderen?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 );

			if ( response == DialogResult.Yes )
			{
				try
				{
					File.Delete( fileInfo.FullName );
					// The row is removed only after the delete succeeds. When it fails, the grid
					// stays unchanged and an error is shown.
					_gridFiles.DeleteRow( rowId );
				}
				catch ( Exception x )
				{
					MessageBox.Show( "Kan bestand '" + fileInfo.FullName + "' niet verwijderen." + Environment.NewLine + x.Message, "Kan bestand niet verwijderen", MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			}
		}


		/// <summary>
		/// Refreshes folder grid, unless already done not too long ago.
		/// </summary>
		private void RefreshFolderGrid( bool forceDirectRefresh = false )
		{
			if ( _gridFiles == null )
			{
				return;
			}

			// Forced refreshes always requery. Otherwise a requery happens only when more than 60
			// seconds have passed since the last one.
			if ( forceDirectRefresh || DateTime.Now.Subtract( _lastRefresh ).TotalSeconds > 60 )
			{
				_gridFiles.Requery();
				_lastRefresh = DateTime.Now;
			}
		}
	}
}
