/*
 * A settings panel for case document folders, built the first time it is painted. It holds the
 * base folder, the archive folder, the folder name pattern and the create-on-new-case option, and
 * stores them as office settings. Three buttons each open a menu that applies to all cases or to
 * the cases selected in the grid. The actions can create folders for cases that have none, match
 * cases to folders that already exist on disk, or clear the stored folder of cases. After each
 * action, except a cancelled clear, the grid is queried again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixmemex.DataModels.Enumerations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using Timer = System.Windows.Forms.Timer;

#pragma warning disable 168

namespace ZenvaVex.Forms.SettingsGui.Documents
{
	/// <summary>
	/// Serves as its own panel through ISettingPanel. The _initialized flag gates Validate and
	/// Save, so they do nothing until the controls exist.
	/// </summary>
	class LetterSettings : Norlania.GUI.UriosControl, ISettingPanel
	{
		private Norlania.GUI.NorlaniaGroupBox _groupWindowsFolders;
		private Norlania.GUI.FlatTextBox _textBaseCaseFolder;
		private Norlania.GUI.FlatTextBox _textArchiveCaseFolder;
		private Norlania.GUI.ChoiceTextBox _textCaseFolderPattern;
		private CheckBox _checkCreateNewCaseFolderOnEnteringNewCase;
		private Button _buttonSearchCaseFolders;
		private Button _buttonCreateCaseFolders;
		private Button _buttonClearAllFolders;
		private CaseDocumentFolderGrid _gridDocumentsFolder;

		public LetterSettings() { }

		public Norlania.GUI.UriosControl Panel
		{
			get { return this; }
		}

		/// <summary>
		/// Building the controls is deferred to the first paint. InitializeControls returns at once
		/// on every later paint.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			InitializeControls();
		}
        
		/// <summary>
		/// Builds the group, docks it to fill the panel and only then reads the configuration,
		/// because ReadConfiguration writes into the text boxes that
		/// CreateLinkingDirectoriesCasesGroup creates.
		/// </summary>
		private void InitializeControls()
		{
			if(_initialized) return;
			
			_groupWindowsFolders = CreateLinkingDirectoriesCasesGroup();
			_groupWindowsFolders.Dock = DockStyle.Fill;
			Controls.Add(_groupWindowsFolders);
			ReadConfiguration();

			_initialized = true;
		}

		private void ReadConfiguration()
		{
			_textBaseCaseFolder.Text = Configuration.Instance.GetSettingAsString("LetterCaseBaseFolder");
			_textArchiveCaseFolder.Text = Configuration.Instance.GetSettingAsString("LetterCaseArchiveFolder");
			_textCaseFolderPattern.Text = Configuration.Instance.GetSettingAsString("LetterCaseFolderTemplate");
			// The create-on-new-case option falls back to false when no setting is stored.
			_checkCreateNewCaseFolderOnEnteringNewCase.Checked = Configuration.Instance.GetSettingAsBoolean("LetterCreateNewCaseFolderOnEnteringNewCase", false);
		}
        
		/// <summary>
		/// Lays controls out top to bottom with a running y offset, scaled through DpiAwareX and
		/// DpiAwareY. The grid takes the space left below the button row and is anchored on all
		/// sides, so it grows with the group.
		/// </summary>
		private Norlania.GUI.NorlaniaGroupBox CreateLinkingDirectoriesCasesGroup()
		{
			var group = new Norlania.GUI.NorlaniaGroupBox("Dossiermappen");

			int y = _y25;
			Label label = GuiMethods.CreateLabel("Hoofdmap (map waarin de dossiermappen zich bevinden)", _x10, y);
			group.Controls.Add(label);

			y += _y20;
			_textBaseCaseFolder = GuiMethods.CreateTextBox(_x15, y, _x300, DpiAwareY(22));
			group.Controls.Add(_textBaseCaseFolder);

			Button button = GuiMethods.CreateButton("Bladeren ...", _textBaseCaseFolder.Right + 10, y, DpiAwareX(120), Properties.Resources.folder_explore);
			// The Tag links each browse button to its own text box, so one handler,
			// OnSelectFolderClick, serves both folders.
			button.Tag = _textBaseCaseFolder;
			button.Click += OnSelectFolderClick;
			button.Height = _textBaseCaseFolder.Height;
			button.FlatAppearance.BorderSize = 0;
			group.Controls.Add(button);

			y += DpiAwareY(30);
			label = GuiMethods.CreateLabel("Archiefmap (map waarin de dossiermappen van de gearchiveerde dossiers zich bevinden)", _x10, y);
			group.Controls.Add(label);

			y += _y20;
			_textArchiveCaseFolder = GuiMethods.CreateTextBox(_x15, y, _x300, DpiAwareY(22));
			group.Controls.Add(_textArchiveCaseFolder);

			button = GuiMethods.CreateButton("Bladeren ...", _textArchiveCaseFolder.Right + 10, y, DpiAwareX(120), Properties.Resources.folder_explore);
			button.Tag = _textArchiveCaseFolder;
			button.Click += OnSelectFolderClick;
			button.Height = _textArchiveCaseFolder.Height;
			button.FlatAppearance.BorderSize = 0;
			group.Controls.Add(button);

			y += DpiAwareY(30);
			label = GuiMethods.CreateLabel("Patroon naam van de dossiermap", _x10, y);
			group.Controls.Add(label);

			y += _y20;
			// Each choice combines placeholder codes from CaseLogic. The last three put a
			// directory separator in the pattern, which makes the case folder one level below a
			// lawyer, category or company folder.
			_textCaseFolderPattern = GuiMethods.CreateChoiceBox(_x15, y, DpiAwareX(315));
			_textCaseFolderPattern.AddChoice(CaseLogic.PATTERN_NUMBER + " - " + CaseLogic.PATTERN_CASENAME);
			_textCaseFolderPattern.AddChoice(CaseLogic.PATTERN_CASENAME);
			_textCaseFolderPattern.AddChoice(CaseLogic.PATTERN_CASENAME + " (" + CaseLogic.PATTERN_NUMBER + ")");
			_textCaseFolderPattern.AddChoice(CaseLogic.PATTERN_LAWYER + Path.DirectorySeparatorChar + CaseLogic.PATTERN_CASENAME + " - " + CaseLogic.PATTERN_NUMBER);
			_textCaseFolderPattern.AddChoice(CaseLogic.PATTERN_CATEGORY + Path.DirectorySeparatorChar + CaseLogic.PATTERN_CASENAME + " - " + CaseLogic.PATTERN_NUMBER);
			_textCaseFolderPattern.AddChoice(CaseLogic.PATTERN_COMPANY + Path.DirectorySeparatorChar + CaseLogic.PATTERN_CASENAME + " - " + CaseLogic.PATTERN_NUMBER);
			group.Controls.Add(_textCaseFolderPattern);
			y += DpiAwareY(30);

			_checkCreateNewCaseFolderOnEnteringNewCase = GuiMethods.CreateCheckBox("Maak nieuwe dossiermap aan bij aanmaken van nieuw dossier", _x15, y, DpiAwareX(350), _y20);
			group.Controls.Add(_checkCreateNewCaseFolderOnEnteringNewCase);
			y += DpiAwareY(30);

			_buttonSearchCaseFolders = GuiMethods.CreateButton("Zoek dossiermappen", _x15, y, DpiAwareX(180), Properties.Resources.find);
			_buttonSearchCaseFolders.Click += OnSearchFoldersClick;
			group.Controls.Add(_buttonSearchCaseFolders);

			_buttonCreateCaseFolders = GuiMethods.CreateButton("Maak dossiermappen", _buttonSearchCaseFolders.Right + 10, y, DpiAwareX(180), Properties.Resources.add);
			_buttonCreateCaseFolders.Click += OnCreateFoldersClick;
			group.Controls.Add(_buttonCreateCaseFolders);

			_buttonClearAllFolders = GuiMethods.CreateButton("Verwijder mapinstellingen", _buttonCreateCaseFolders.Right + 10, y, DpiAwareX(180), Properties.Resources.delete);
			_buttonClearAllFolders.Click += OnClearAllFoldersClick;
			group.Controls.Add(_buttonClearAllFolders);

			_gridDocumentsFolder = new CaseDocumentFolderGrid();
			_gridDocumentsFolder.Name = "CaseDocumentFolderGrid";
			_gridDocumentsFolder.Top = _buttonCreateCaseFolders.Bottom;
			_gridDocumentsFolder.Left = _x15;
			_gridDocumentsFolder.Width = group.ClientSize.Width - DpiAwareX(30);
			// Height is whatever the group's client area leaves below the buttons, minus a bottom
			// margin.
			_gridDocumentsFolder.Height = group.ClientSize.Height - _gridDocumentsFolder.Top - DpiAwareY(15);
			_gridDocumentsFolder.Requery();
			_gridDocumentsFolder.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			group.Controls.Add(_gridDocumentsFolder);
			
			return group;
		}

		private void OnLetterTemplateTextChanged(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Checks that the base folder exists, which may prompt to create it. A non-empty pattern
		/// must contain the case name or number code, and if it does not, an error is added and the
		/// pattern box is cleared. An empty pattern passes.
		/// </summary>
		public void Validate(DataValidation validation)
		{
			if(!_initialized) return;
			CheckBaseFolder(_textBaseCaseFolder.Text.Trim());
			string caseFolderPattern = _textCaseFolderPattern.Text.Trim();
			bool caseFolderNameContainsName = caseFolderPattern.Contains(CaseLogic.PATTERN_CASENAME) || caseFolderPattern.Contains(CaseLogic.PATTERN_NUMBER);
			if(!string.IsNullOrEmpty(caseFolderPattern) && !caseFolderNameContainsName)
			{
				validation.AddMessage("'" + caseFolderPattern + "' is geen geldig mappatroon." + Environment.NewLine + "Deze moet minimaal de waarde " + CaseLogic.PATTERN_CASENAME + " of " + CaseLogic.PATTERN_NUMBER + " bevatten.", DataValidationEnumeration.Error);
				_textCaseFolderPattern.Text = string.Empty;
			}
		}

		/// <summary>
		/// Writes the trimmed text of each field and the checkbox state as office settings. The
		/// action methods call this first, so they work with what is on screen.
		/// </summary>
		public void Save()
		{
			if(!_initialized) return;

			Configuration.Instance.SetOfficeSetting("LetterCaseBaseFolder", _textBaseCaseFolder.Text.Trim());
			Configuration.Instance.SetOfficeSetting("LetterCaseArchiveFolder", _textArchiveCaseFolder.Text.Trim());
			Configuration.Instance.SetOfficeSetting("LetterCaseFolderTemplate", _textCaseFolderPattern.Text.Trim());
			Configuration.Instance.SetOfficeSetting("LetterCreateNewCaseFolderOnEnteringNewCase", _checkCreateNewCaseFolderOnEnteringNewCase.Checked);
		}

		/// <summary>
		/// The text box to fill comes from the Tag that CreateLinkingDirectoriesCasesGroup set on
		/// the button. If the Tag holds no FlatTextBox, nothing happens.
		/// </summary>
		private void OnSelectFolderClick(object sender, EventArgs e)
		{
			Norlania.GUI.FlatTextBox textbox = (sender as Button).Tag as Norlania.GUI.FlatTextBox;
			if(textbox == null) return;
			GuiMethods.SelectFolder(textbox, FindForm());
		}

		/// <summary>
		/// Each click builds a new menu at the cursor. The "all" item passes no ids; the "selected"
		/// item passes the grid's selected row ids.
		/// </summary>
		private void OnSearchFoldersClick(object sender, EventArgs e)
		{
			ContextMenuStrip myProcessMenu = new ContextMenuStrip();
			myProcessMenu.Items.Add("Zoek mappen voor alle dossiers").Click += (a, c) => SearchCaseFolders();
			myProcessMenu.Items.Add("Zoek mappen voor de geselecteerde dossiers").Click += (a, c) => SearchCaseFolders(_gridDocumentsFolder.GetSelectedRowIds().ToList());
			myProcessMenu.Visible = true;
			myProcessMenu.Show(Cursor.Position);
		}

		private void OnCreateFoldersClick(object sender, EventArgs e)
		{
			ContextMenuStrip myProcessMenu = new ContextMenuStrip();
			myProcessMenu.Items.Add("Maak nieuwe mappen voor alle dossiers").Click += (a, c) => CreateCaseFolders();
			myProcessMenu.Items.Add("Maak nieuwe mappen voor de geselecteerde dossiers").Click += (a, c) => CreateCaseFolders(_gridDocumentsFolder.GetSelectedRowIds().ToList());
			myProcessMenu.Visible = true;
			myProcessMenu.Show(Cursor.Position);
		}

		private void OnClearAllFoldersClick(object sender, EventArgs e)
		{
			ContextMenuStrip myProcessMenu = new ContextMenuStrip();
			myProcessMenu.Items.Add("Verwijder mapinstellingen van alle dossiers").Click += (a, c) => DeleteCaseFolderSettings();
			myProcessMenu.Items.Add("Verwijder mapinstellingen van geselecteerde dossiers").Click += (a, c) => DeleteCaseFolderSettings(_gridDocumentsFolder.GetSelectedRowIds().ToList());
			myProcessMenu.Visible = true;
			myProcessMenu.Show(Cursor.Position);
		}
		
		/// <summary>
		/// A null caseIds means all cases and is passed on as it is. For example, three selected
		/// ids give the prompt text "de 3 geselecteerde dossiers", while a single id uses the
		/// singular text.
		/// </summary>
		private void DeleteCaseFolderSettings(List<Guid> caseIds = null)
		{
			string msg;
			if(caseIds == null)
				msg = "alle dossiers";
			else
			if(caseIds.Count == 1)
				msg = "het geselecteerde dossier";
			else
				msg = string.Format("de {0} geselecteerde dossiers", caseIds.Count);

			if(MessageBox.Show("Weet u zeker dat u de mapinstellingen voor " + msg + " wilt verwijderen?", "Urios", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				return;
			Case.SetDocumentFoldersEmpty(caseIds);
			_gridDocumentsFolder.Requery();
		}

		/// <summary>
		/// Runs inside a data transaction that is committed in the finally block, including on the
		/// early returns. GetBaseCaseFolder returns null when the base folder or pattern is empty
		/// or the folder check fails, and then nothing is created.
		/// </summary>
		private void CreateCaseFolders(List<Guid> caseIds = null)
		{
			DataCommandFactory.Instance.BeginTransaction();
			try
			{
				Save();
				CaseList cases = GetCasesWithoutDocumentsFolder(caseIds);
				var baseCaseFolder = GetBaseCaseFolder(_textBaseCaseFolder.Text.Trim(),_textCaseFolderPattern.Text.Trim());
				if (string.IsNullOrEmpty(baseCaseFolder))
					return;
				// The confirmation appears only when there are cases to process. With an empty
				// list, the loop does nothing and the grid is queried again.
				if (cases.Any())
				{
					if (MessageBox.Show(string.Format("Weet u zeker dat u {0} dossiermappen wilt aanmaken in {1}?", cases.Count, _textBaseCaseFolder.Text.Trim()), string.Format("{0} dossiermappen aanmaken?", cases.Count),
						MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
						return;
				}

				MainForm.Instance.SetHourglass();

				var progress = new Norlania.GUI.OnTopProgressMessage();
				progress.Show();

				foreach (Case caseInList in cases)
				{
					progress.Text = caseInList.Name;
					CaseLogic.CreateNewCaseFolder(caseInList);
					// Each case is saved straight after CaseLogic.CreateNewCaseFolder has run for
					// it.
					caseInList.Save();
				}
				progress.Close();
				_gridDocumentsFolder.Requery();
				MainForm.Instance.ReleaseHourglass();
			}
			finally
			{
				DataCommandFactory.Instance.CommitTransaction();
			}
		}

		/// <summary>
		/// Matches cases that have no folder to folders that already exist under the base and
		/// archive folders. Matches are written straight to the Cases table. Nothing happens when
		/// the base folder or pattern is empty.
		/// </summary>
		private void SearchCaseFolders(List<Guid> caseIds = null)
		{
			string baseFolder = _textBaseCaseFolder.Text.Trim();
			string baseArchiveFolder = _textArchiveCaseFolder.Text.Trim();
			string caseFolderPattern = _textCaseFolderPattern.Text.Trim();
			var baseCaseFolder = GetBaseCaseFolder(baseFolder, caseFolderPattern);
			var baseCaseArchiveFolder = GetBaseCaseFolder(baseArchiveFolder, caseFolderPattern);
			if (string.IsNullOrEmpty(baseCaseFolder))
				return;
			var progress = new Norlania.GUI.OnTopProgressMessage();
			progress.Show();
			try
			{
				Save();

				CaseList cases = GetCasesWithoutDocumentsFolder(caseIds);

				//Get all folders
				int parts = caseFolderPattern.Trim(Path.DirectorySeparatorChar).CountChar(Path.DirectorySeparatorChar);
				List<string> folders = new List<string>();
				if (Directory.Exists(baseFolder))
					folders.AddRange(Directory.GetDirectories(baseFolder).ToList());
				if (Directory.Exists(baseArchiveFolder))
					folders.AddRange(Directory.GetDirectories(baseArchiveFolder).ToList());
				// The walk goes one level deeper each pass. With parts 1, dirs[1] is the top-level
				// list and dirs[0] receives its subfolders, which are also appended to folders. As
				// a result, folders holds paths at every depth from the top level down to parts
				// levels below it.
				if (parts > 0)
				{
					List<string>[] dirs = new List<string>[parts + 1];
					dirs[parts] = folders;
					for (; parts > 0; parts--)
					{
						dirs[parts - 1] = new List<string>();
						foreach (string path in dirs[parts])
							dirs[parts - 1].AddRange(Directory.GetDirectories(path));
						folders.AddRange(dirs[parts - 1]);
					}
				}
			
				var matchedFolders = new Dictionary<Guid, string>(); //<caseId, foldername>
				int i = 0;
				int count = cases.Count;
				foreach (Case caseInList in cases)
				{
					// The progress text is refreshed every tenth case. For example, i 30 of 120
					// cases shows 25%.
					if (i % 10 == 0)
					{
						float percent = i / (float)count;
						progress.Text = $"Bezig met zoeken {percent:P0} . . .{Environment.NewLine}{matchedFolders.Count} gevonden";
					}
					i++;
					// Stays empty unless the case is archived and an archive pattern exists, in
					// which case the archive path is tried first.
					string folderToMatch = string.Empty;

					if (caseInList.CasePhase == CasePhaseEnumeration.Archive && baseCaseArchiveFolder != null)
					{
						folderToMatch = CaseLogic.ReplacePatternCodes(baseCaseArchiveFolder, caseInList);
					}
					if (folders.Contains(folderToMatch))
					{
						matchedFolders.Add(caseInList.Id, folderToMatch);
					}
					else
					{
						// The pattern resolved for the case under the base folder is tried next,
						// and must be an exact path match.
						folderToMatch = CaseLogic.ReplacePatternCodes(baseCaseFolder, caseInList);
						if (folders.Contains(folderToMatch))
						{
							matchedFolders.Add(caseInList.Id, folderToMatch);
						}
						else
						{
							//Voor de zekerheid ook eens kijken via het dossiernummer (maar alleen als dit uniek is).
							if (!string.IsNullOrWhiteSpace(caseInList.Number))
							{
								// As a fallback, a case number found inside exactly one folder
								// path is a match. If several paths contain it, the number must
								// stand as a whole token between spaces or slashes in exactly one
								// of them.
								var foldersWithNumber = folders.Where(f => f.Contains(caseInList.Number));
								if (foldersWithNumber.Count() == 1)
								{
									matchedFolders.Add(caseInList.Id, foldersWithNumber.First());
									continue;
								}
								if (foldersWithNumber.Count() > 1)
								{
									var foldersWithNumberSeperatedBySpaceSlash = foldersWithNumber.Where(m => m.Split(' ', '/', '\\').Contains(caseInList.Number));
									if (foldersWithNumberSeperatedBySpaceSlash.Count() == 1)
									{
										matchedFolders.Add(caseInList.Id, foldersWithNumberSeperatedBySpaceSlash.First());
										continue;
									}
								}
							}
							// Voor de zekerheid ook eens kijken via de woorden in de Case naam.
							var wordsInCaseName = caseInList.Name.Split(' ', '/', '\\', '.', '-', ',', '(', '{', '[', ')', '}', ']', '`', '\'', ':', ';', '|', '!', '?', '#', '<', '>', '\"').Where(w => w.Length > 1);
							var foldersWithWordsInCaseName = folders.Where(f => f.ContainsAllOf(wordsInCaseName));
							if (foldersWithWordsInCaseName.Count() == 1)
							{
								matchedFolders.Add(caseInList.Id, foldersWithWordsInCaseName.First());
							}
						}
					}
				}
				//Save folders. we're using n parallel threads
				if (matchedFolders.Any())
				{
					progress.Text = "Bezig met opslaan van gevonden dossiermappen.";
					// Each match is written by its own update command that sets
					// CasesDocumentsFolder for that CasesGUID, with the matches run in parallel
					// through Parallel.ForEach.
					Parallel.ForEach(matchedFolders, match =>
					{
						using (var command = DataCommandFactory.Instance.GetUpdateDataCommand())
						{
							command.TableName = "Cases";

							command.AddValue("CasesDocumentsFolder", match.Value);
							command.Where.AddWhere("CasesGUID", match.Key);
							command.Execute();
						}
					});
				}
				MessageBox.Show($"{matchedFolders.Count} mappen gevonden voor {cases.Count} dossiers.");
			}
			finally
			{
				progress.Close();
				_gridDocumentsFolder.Requery();
			}
		}
		
		/// <summary>
		/// Reads only cases whose documents folder is not set. The search is limited to caseIds
		/// when the list is given; null reads all such cases.
		/// </summary>
		private static CaseList GetCasesWithoutDocumentsFolder(List<Guid> caseIds)
		{
			var filter = new CaseFilter();
			filter.HasDocumentsFolder = Trivalent.False;
			if (caseIds != null)
				filter.CaseIds = caseIds;
			var cases = new CaseList();
			cases.ReadList(filter);
			return cases;
		}

		/// <summary>
		/// Returns the base folder joined to the pattern with a directory separator, for example
		/// base plus separator plus case-name code. An empty argument or a failed CheckBaseFolder
		/// gives null.
		/// </summary>
		private string GetBaseCaseFolder(string caseFolder, string caseFolderPattern)
		{
			if (string.IsNullOrEmpty(caseFolderPattern) || string.IsNullOrEmpty(caseFolder))
				return null;
			if (!CheckBaseFolder(caseFolder))
				return null;
			caseFolder = caseFolder + Path.DirectorySeparatorChar + caseFolderPattern;
			return caseFolder;
		}

		/// <summary>
		/// An empty or existing folder passes. A missing folder prompts, and it passes only if the
		/// user agrees and CreateDirectory succeeds. A refusal or a failed creation returns false.
		/// </summary>
		private bool CheckBaseFolder(string baseCaseFolder)
		{
			if (!string.IsNullOrEmpty(baseCaseFolder) && !Directory.Exists(baseCaseFolder))
			{
				if (MessageBox.Show("De hoofmap " + baseCaseFolder + " bestaat niet. " + Environment.NewLine + "Wilt u deze aanmaken?", "Waarschuwing", MessageBoxButtons.YesNo) != DialogResult.Yes)
					return false;
				try
				{
					Directory.CreateDirectory(baseCaseFolder);
					return true;
				}
				catch { }
			}
			else
				return true;
			return false;
		}
	}
}
