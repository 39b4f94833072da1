/*
 * Shows a modal dialog that wraps a MakingFinalPanel and adds OK, Cancel, an options toggle and a
 * save-as-default button in a row under it. The constructor only stores its flags and sets a
 * provisional size, and OnCreateControl later builds the panel from those flags, lays out the
 * buttons and resizes the form to fit. OK closes the dialog with DialogResult.OK only when the
 * panel's email and save-copy-as-PDF checks both pass. The panel stays reachable through the
 * MakingFinalPanel property.
 */
using System;
using System.Drawing;
using Norlania.DataAccess;
using Norlania.GUI;
using ZenvaVex.Forms.PrintPreviewGui;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using System.Windows.Forms;
using UriosCommon.DatabaseLayer;
using Ookii.Dialogs.WinForms;

namespace ZenvaVex.Forms.PrintPreviewGui
{
	/// <summary>
	/// This form is only used when the user has to give his opinion about the print operation. This is for example the case in the credit overview.
	/// </summary>
	public class MakingFinalForm : UriosForm
	{
		#region datamembers

		private EnterControlList _enterList;
		private MakingFinalPanel _makingFinalPanel;

		private bool _isSpecificationChecked;

		private readonly bool _isPrintFinalVersion = false;
		private bool _isOpenedForReminder = false;

		private bool _existingInvoice;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="isPrintFinalVersion">Define if this print operation will be the final print operation</param>
		public MakingFinalForm(bool isPrintFinalVersion, bool isOpenedForReminder, string formTitle, bool existingInvoice = false)
		{
			// Electronic billing counts as enabled when either the configuration flag or the
			// license flag is set.
			bool moduleElectronicBilling = Configuration.Instance.ModuleElectronicBilling || LicenseManager.Instance.ModuleLedes;
			// This height is provisional because OnCreateControl replaces it. Example at 100%
			// scaling: reminder mode gives 325, or 200 once the 125 below is subtracted when
			// electronic billing is off.
			int clientSizeHeight = isOpenedForReminder ? DpiAwareY(325) : DpiAwareY(375);

			if (moduleElectronicBilling == false)
			{
				clientSizeHeight -= DpiAwareY(125);
			}

			ClientSize = new Size(_x600, clientSizeHeight);
			StartPosition = FormStartPosition.CenterScreen;
			Name = "MakingFinalForm";
			Icon = Properties.Resources.zenvavex;
			ShowInTaskbar = false;
			Text = formTitle;

			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			KeyPreview = true;
			KeyDown += OnMakingFinalFormKeyDown;

			_enterList = new EnterControlList();
			// The flags must be stored here because the panel that needs them is not built until
			// OnCreateControl runs.
			_isPrintFinalVersion = isPrintFinalVersion;
			_isOpenedForReminder = isOpenedForReminder;
			_existingInvoice = existingInvoice;
		}

		/// <summary>
		/// Event die uitgevoerd wordt wanneer het form wordt gecreeerd.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			_makingFinalPanel = new MakingFinalPanel(this, _isPrintFinalVersion, _isOpenedForReminder, _existingInvoice);
			Controls.Add(_makingFinalPanel);

			// Tray and duplex options start hidden, and OnOptionsClick toggles them.
			_makingFinalPanel.ShowTrayAndDuplexOptions = false;

			var buttonOk = new OkButton();
			buttonOk.Text = "OK";
			buttonOk.Width = _x100;
			// Buttons are placed right to left along the panel's bottom edge. OK sits 120 from the
			// panel's right edge, Cancel 110 (width plus gap) further left, then options 110 left
			// and save-as-default 150 left of that.
			buttonOk.Location = new Point(_makingFinalPanel.Right - DpiAwareX(120), _makingFinalPanel.Bottom);
			buttonOk.Click += (s, e) =>
			{
				// If either check fails, the dialog stays open and no DialogResult is set.
				if (_makingFinalPanel.CheckEmailSettings() == false || _makingFinalPanel.CheckSaveCopyAsPdfSettings() == false)
				{
					return;
				}

				DialogResult = DialogResult.OK;
				Close();
			};

			Controls.Add(buttonOk);
			_enterList.Add(buttonOk);

			var buttonCancel = new CancelButton();
			buttonCancel.Width = _x100;
			buttonCancel.Location = new Point(buttonOk.Left - _x100 - _x10, _makingFinalPanel.Bottom);
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Click += (s, e) =>
			{
				Close();
			};

			Controls.Add(buttonCancel);
			_enterList.Add(buttonCancel);

			CancelButton = buttonCancel;

			var buttonOptions = GuiMethods.CreateButton("Meer opties", buttonCancel.Left - DpiAwareX(110), _makingFinalPanel.Bottom);
			buttonOptions.Height = buttonCancel.Height;
			Controls.Add(buttonOptions);
			buttonOptions.Click += new EventHandler(OnOptionsClick);

			var buttonSaveAsDefault = GuiMethods.CreateButton("Opslaan als standaard", buttonOptions.Left - DpiAwareX(150), _makingFinalPanel.Bottom, DpiAwareX(140));
			buttonSaveAsDefault.Height = buttonCancel.Height;
			Controls.Add(buttonSaveAsDefault);
			buttonSaveAsDefault.Click += new EventHandler(OnSaveAsDefaultClick);

			// The final size fits the panel plus a 10 px margin and the button row.
			ClientSize = new Size(_makingFinalPanel.Right + _x10, buttonOk.Bottom + _y10);
		}

		/// <summary>
		/// Event that will be executed when key in key down
		/// </summary>
		private void OnMakingFinalFormKeyDown(object sender, KeyEventArgs e)
		{
			// Because KeyPreview is on, Escape closes the dialog even when a child control has
			// focus.
			if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}

		private void OnSaveAsDefaultClick(object sender, EventArgs e)
		{
			_makingFinalPanel.SaveDefaultPrintSettings();
		}

		private void OnOptionsClick(object sender, EventArgs e)
		{
			var value = !_makingFinalPanel.ShowTrayAndDuplexOptions;

			_makingFinalPanel.ShowTrayAndDuplexOptions = value;
			// The width is recomputed because the panel's right edge can change when the options
			// are shown or hidden.
			SetClientSizeWidth(_makingFinalPanel.Right + _x10);

			// The cast relies on this handler being attached only to the options button.
			var button = sender as Button;
			if (value)
			{
				button.Text = "Minder opties";
			}
			else
			{
				button.Text = "Meer opties";
			}
		}
		#region Properties
		public MakingFinalPanel MakingFinalPanel
		{
			get { return _makingFinalPanel; }
		}

		public bool IsSpecificationChecked
		{
			get { return _isSpecificationChecked; }
			set { _isSpecificationChecked = value; }
		}
		#endregion
	}
}
