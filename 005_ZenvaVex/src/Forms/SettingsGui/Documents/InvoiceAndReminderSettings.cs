/*
 * Lets the user choose where invoice and reminder PDFs are stored: a general output folder per
 * document type, and a subfolder inside the case folder. Controls are built on the first paint and
 * then filled from configuration. Each time the panel becomes visible, the root subfolder setting
 * is checked again, and if it changed, both subfolder combos are refilled from the directory tree
 * under it. When Validate runs before Save, it empties any output folder whose checkbox is off,
 * and Save then stores that empty value. Validate and Save do nothing until the panel has painted
 * once.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library;

namespace ZenvaVex.Forms.SettingsGui.Documents
{
	internal class InvoiceAndReminderSettings : UriosControl, ISettingPanel
	{
		/// <summary>
		/// Vertical step between rows in both groups, taken from the inherited _y25 value.
		/// </summary>
		private readonly int _lineHeight;
		/// <summary>
		/// Indent for the rows nested under a checkbox (path box, subfolder label), scaled with
		/// DpiAwareX.
		/// </summary>
		private readonly int _left;

		private Button _buttonSelectInvoiceOutputFolder;
		private Button _buttonSelectReminderOutputFolder;
		private CheckBox _checkSetInvoiceOutputFolder;
		private CheckBox _checkSaveInvoiceToCaseSubFolder;
		private CheckBox _checkSetReminderOutputFolder;
		private CheckBox _checkSaveReminderToCaseSubFolder;
		private ComboBox _comboSubfolderForSavingInvoices;
		private ComboBox _comboSubfolderForSavingReminders;

		private FlatTextBox _textInvoiceOutputFolder;
		private FlatTextBox _textReminderOutputFolder;
		/// <summary>
		/// Root subfolder setting the combos were last filled from. It is null until the first fill
		/// and is compared with the current setting, so the directory scan runs only when the
		/// setting changes.
		/// </summary>
		private string _rootSubFolder;

		public InvoiceAndReminderSettings()
		{
            _lineHeight = _y25;
            _left = DpiAwareX(35);
		}

		public UriosControl Panel => this;

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

            // OnPaint fires repeatedly, but InitializeControls returns at once after its first
            // run, so controls are created and configuration is read only once.
            InitializeControls();
		}

		private void InitializeControls()
		{
			if (_initialized)
            {
                return;
            }

			var invoiceGroup = CreateInvoiceGroup();
			Controls.Add(invoiceGroup);
			
			var reminderGroup = CreateReminderGroup();
			reminderGroup.Top = reminderGroup.Height + _x20;
			Controls.Add(reminderGroup);

			// Subscribed only after the controls exist, and OnVisibleChanged also checks
			// _initialized, so it never touches unbuilt combos.
			VisibleChanged += OnVisibleChanged;
			// Must follow building both groups, because ReadConfiguration writes into the fields
			// created by CreateInvoiceGroup and CreateReminderGroup.
			ReadConfiguration();

			_initialized = true;
		}

		public void OnVisibleChanged(object sender, EventArgs e)
		{
			if (Visible && _initialized)
            {
                // Picks up a root subfolder setting that changed while this panel was hidden.
                UpdateCaseSubFolderConfiguration();
            }
        }

		private void ReadConfiguration()
		{
			// Invoice
			_textInvoiceOutputFolder.Text = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString("PdfOutputFolder");
			_checkSaveInvoiceToCaseSubFolder.Checked = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsBoolean("SavePdfInvoicesInCaseFolder", false);
			// There is no separate stored flag: the general-folder checkbox is on exactly when a
			// path is stored, so a whitespace-only path reads back as unchecked.
			_checkSetInvoiceOutputFolder.Checked = !String.IsNullOrWhiteSpace(_textInvoiceOutputFolder.Text);
			// Set explicitly, because CheckedChanged does not fire when Checked stays at its
			// default of false.
			_textInvoiceOutputFolder.ReadOnly = !_checkSetInvoiceOutputFolder.Checked;
			_buttonSelectInvoiceOutputFolder.Enabled = _checkSetInvoiceOutputFolder.Checked;

			// Reminder
			_textReminderOutputFolder.Text = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString("PdfOutputReminderFolder");
			_checkSaveReminderToCaseSubFolder.Checked = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsBoolean("SavePdfRemindersInCaseFolder", false);
			_checkSetReminderOutputFolder.Checked = !String.IsNullOrWhiteSpace(_textReminderOutputFolder.Text);
			_textReminderOutputFolder.ReadOnly = !_checkSetReminderOutputFolder.Checked;
			_buttonSelectReminderOutputFolder.Enabled = _checkSetReminderOutputFolder.Checked;

			// Case folder configuration
			UpdateCaseSubFolderConfiguration();
			// Text is assigned directly, so a stored subfolder that is not among the scanned items
			// still shows.
			_comboSubfolderForSavingInvoices.Text = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString("SubfolderInvoices");
			_comboSubfolderForSavingReminders.Text = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString("SubfolderReminders");
		}

		private void UpdateCaseSubFolderConfiguration()
		{
			var rootSubFolder = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString("SubfolderRootFolder");
			// An unchanged setting means the combos already hold the right list; returning here
			// keeps the user's current text and avoids rescanning the disk.
			if (_rootSubFolder == rootSubFolder)
            {
                return;
            }

			// A blank root disables both combos without clearing their items, and Save then skips
			// both subfolder settings.
			var enabled = !String.IsNullOrWhiteSpace(rootSubFolder);
			if (enabled)
            {
                PopulateSubFolderCombobox(rootSubFolder);
            }

			_comboSubfolderForSavingInvoices.Enabled = enabled;
			_comboSubfolderForSavingReminders.Enabled = enabled;
			_rootSubFolder = rootSubFolder;
		}

		private NorlaniaGroupBox CreateInvoiceGroup()
		{
			// The width follows the panel's client width, and the anchor keeps the group stretched
			// when the panel resizes.
			var invoiceGroup = new NorlaniaGroupBox("Declaraties opslaan als pdf")
            {
                Width = ClientSize.Width,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };

            // Rows run top-down from the group's inner top, advancing by _lineHeight: the
            // checkbox, the path box with its browse button, the case-folder checkbox, then the
            // subfolder label with its combo.
            var top = invoiceGroup.InnerTop;
            _checkSetInvoiceOutputFolder = GuiMethods.CreateCheckBox("in algemene map", _x15, top, DpiAwareX(350), _y20);
			_checkSetInvoiceOutputFolder.CheckedChanged += OnSetInvoiceOutputFolderCheckBoxCheckChanged;
			invoiceGroup.Controls.Add(_checkSetInvoiceOutputFolder);
			top += _lineHeight;

			_textInvoiceOutputFolder = GuiMethods.CreateTextBox(_left, top, _x400, DpiAwareY(22));
			invoiceGroup.Controls.Add(_textInvoiceOutputFolder);
			// The browse button's Tag, set below, is the one OnSelectFolderClick reads to find its
			// text box.
			_checkSetInvoiceOutputFolder.Tag = _textInvoiceOutputFolder;
			_buttonSelectInvoiceOutputFolder = GuiMethods.CreateButton("Browse ...", _textInvoiceOutputFolder.Right + 10, top, DpiAwareX(120), Properties.Resources.folder_explore);
			_buttonSelectInvoiceOutputFolder.Tag = _textInvoiceOutputFolder;
			_buttonSelectInvoiceOutputFolder.Click += OnSelectFolderClick;
			// Matched to the text box height so the button lines up with the path field on the
			// same row.
			_buttonSelectInvoiceOutputFolder.Height = _textInvoiceOutputFolder.Height;
			_buttonSelectInvoiceOutputFolder.FlatAppearance.BorderSize = 0;
			invoiceGroup.Controls.Add(_buttonSelectInvoiceOutputFolder);
			top += _lineHeight;

			_checkSaveInvoiceToCaseSubFolder = GuiMethods.CreateCheckBox("in dossiermap", _x15, top, DpiAwareX(350), _y20);
			invoiceGroup.Controls.Add(_checkSaveInvoiceToCaseSubFolder);
			top += _lineHeight;

			var label = GuiMethods.CreateLabel("submap", _left, top);
			invoiceGroup.Controls.Add(label);

			_comboSubfolderForSavingInvoices = new ComboBox();
			_comboSubfolderForSavingInvoices.Left = label.Right + 10;
			_comboSubfolderForSavingInvoices.Top = top;
			_comboSubfolderForSavingInvoices.Width = _x300;
			// Sorted keeps the list alphabetical, regardless of the depth-first order in which
			// PopulateSubDirectory adds paths.
			_comboSubfolderForSavingInvoices.Sorted = true;
			invoiceGroup.Controls.Add(_comboSubfolderForSavingInvoices);

			// The group height is derived from its last control plus a bottom margin, so adding a
			// row below the combo means changing this.
			invoiceGroup.Height = _comboSubfolderForSavingInvoices.Bottom + _y10;
			return invoiceGroup;
		}

		/// <summary>
		/// Mirrors CreateInvoiceGroup for reminders, assigning the reminder fields that
		/// ReadConfiguration, Validate and Save use.
		/// </summary>
		private NorlaniaGroupBox CreateReminderGroup()
		{
			var reminderGroup = new NorlaniaGroupBox("Herinneringen opslaan als pdf")
            {
                Width = ClientSize.Width,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };

            var top = reminderGroup.InnerTop;
            _checkSetReminderOutputFolder = GuiMethods.CreateCheckBox("in algemene map", _x15, top, DpiAwareX(350), _y20);
			_checkSetReminderOutputFolder.CheckedChanged += OnSetReminderOutputFolderCheckBoxCheckChanged;
			reminderGroup.Controls.Add(_checkSetReminderOutputFolder);
			top += _lineHeight;

			_textReminderOutputFolder = GuiMethods.CreateTextBox(_left, top, _x400, DpiAwareY(22));
			reminderGroup.Controls.Add(_textReminderOutputFolder);
			_checkSetReminderOutputFolder.Tag = _textReminderOutputFolder;
			_buttonSelectReminderOutputFolder = GuiMethods.CreateButton("Browse ...", _textReminderOutputFolder.Right + 10, top, DpiAwareX(120), Properties.Resources.folder_explore);
			_buttonSelectReminderOutputFolder.Tag = _textReminderOutputFolder;
			_buttonSelectReminderOutputFolder.Click += OnSelectFolderClick;
			_buttonSelectReminderOutputFolder.Height = _textReminderOutputFolder.Height;
			_buttonSelectReminderOutputFolder.FlatAppearance.BorderSize = 0;
			reminderGroup.Controls.Add(_buttonSelectReminderOutputFolder);
			top += _lineHeight;

			_checkSaveReminderToCaseSubFolder = GuiMethods.CreateCheckBox("in dossiermap", _x15, top, DpiAwareX(350), _y20);
			reminderGroup.Controls.Add(_checkSaveReminderToCaseSubFolder);
			top += _lineHeight;

			var label = GuiMethods.CreateLabel("submap", _left, top);
			reminderGroup.Controls.Add(label);

			_comboSubfolderForSavingReminders = new ComboBox();
			_comboSubfolderForSavingReminders.Left = label.Right + 10;
			_comboSubfolderForSavingReminders.Top = top;
			_comboSubfolderForSavingReminders.Width = _x300;
			_comboSubfolderForSavingReminders.Sorted = true;
			reminderGroup.Controls.Add(_comboSubfolderForSavingReminders);

			reminderGroup.Height = _comboSubfolderForSavingReminders.Bottom + _y10;
			return reminderGroup;
		}

		public void Validate(DataValidation validation)
		{
			// Skips everything when the panel was never shown, so an unvisited panel adds no
			// messages.
			if (!_initialized)
            {
                return;
            }

			// Invoice outputfolder
			if (_checkSetInvoiceOutputFolder.Checked)
			{
				ValidateOutputFolder(validation, _textInvoiceOutputFolder, "declaratie");
				// Besides the local checks, the configuration layer validates the trimmed path as
				// an office setting and adds its messages to the same validation.
				UriosCommon.BusinessLayer.Configuration.Instance.ValidateOfficeSetting("PdfOutputFolder", _textInvoiceOutputFolder.Text.Trim(), validation);
			}
			else
			{
				// Clearing the text here makes Save store an empty folder, which ReadConfiguration
				// later reads back as the checkbox being off.
				_textInvoiceOutputFolder.Text = String.Empty;
			}

			// Reminder outputfolder
			if (_checkSetReminderOutputFolder.Checked)
			{
				ValidateOutputFolder(validation, _textReminderOutputFolder, "herinnering");
				UriosCommon.BusinessLayer.Configuration.Instance.ValidateOfficeSetting("PdfOutputReminderFolder", _textReminderOutputFolder.Text.Trim(), validation);
			}
			else
			{
				_textReminderOutputFolder.Text = String.Empty;
			}
		}

		private void ValidateOutputFolder(DataValidation validation, FlatTextBox textBox, string subject)
		{
			// Trimmed so that a path of only spaces counts as empty, matching the trimmed value
			// that Save stores.
			var folder = textBox.Text.Trim();
			if (String.IsNullOrEmpty(folder))
			{
				// An empty path gives an Information_90 message, while a path that does not exist
				// gives a Warning.
				validation.AddMessage($"Voer een algemene map in voor een {subject}.", DataValidationEnumeration.Information_90);
			}
			else if (!System.IO.Directory.Exists(folder))
			{
				validation.AddMessage($"Directory '{folder}' bestaat niet.", DataValidationEnumeration.Warning);
			}
		}

		private void PopulateSubFolderCombobox(string rootFolder)
		{
			var rootFolderInfo = new System.IO.DirectoryInfo(rootFolder);

			// Cleared before the existence check, so a root that does not exist leaves both combos
			// empty while UpdateCaseSubFolderConfiguration still enables them.
			ClearSubfolderControls();
			if (!rootFolderInfo.Exists)
            {
                return;
            }

            PopulateSubDirectory(rootFolder, rootFolderInfo);
		}

		/// <summary>
		/// The walk is depth-first and adds each folder's descendants before the folder itself. For
		/// example, a root R containing R\A\B adds the entry for B before the entry for A. A folder
		/// that cannot be read or has vanished adds nothing below it, and its siblings are still
		/// scanned.
		/// </summary>
		private void PopulateSubDirectory(string rootPath, System.IO.DirectoryInfo directoryInfo)
		{
			// Recursive populates all subfolders of the root folder.
			System.IO.DirectoryInfo[] directories;
			try
			{
				directories = directoryInfo.GetDirectories();
			}
			catch (UnauthorizedAccessException)
			{
				return;
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				return;
			}
			foreach (var directory in directories)
			{
				PopulateSubDirectory(rootPath, directory);

				// Each item is the path as returned by PathTools.RemoveBasePath for the root, and
				// the same list goes into both combos.
				var relativePath = PathTools.RemoveBasePath(directory.FullName, rootPath);
				_comboSubfolderForSavingInvoices.Items.Add(relativePath);
				_comboSubfolderForSavingReminders.Items.Add(relativePath);
			}
		}

		public void Save()
		{
			// Without this guard, Save would read controls that were never created.
			if (!_initialized)
            {
                return;
            }

            // Invoice
            UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("PdfOutputFolder", _textInvoiceOutputFolder.Text.Trim());
			UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("PdfOutputReminderFolder", _textReminderOutputFolder.Text.Trim());
			// The case-folder flags are saved independently of the general folders, so both
			// targets can be on at once.
			UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("SavePdfInvoicesInCaseFolder", _checkSaveInvoiceToCaseSubFolder.Checked);
			UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("SavePdfRemindersInCaseFolder", _checkSaveReminderToCaseSubFolder.Checked);

			// Subfolders
			if (_comboSubfolderForSavingInvoices.Enabled)
			{
				UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("SubfolderInvoices", _comboSubfolderForSavingInvoices.Text);
			}
			if (_comboSubfolderForSavingReminders.Enabled)
			{
				UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("SubfolderReminders", _comboSubfolderForSavingReminders.Text);
			}
		}

		private void ClearSubfolderControls()
		{
			_comboSubfolderForSavingInvoices.Items.Clear();
			_comboSubfolderForSavingInvoices.Text = String.Empty;
			_comboSubfolderForSavingReminders.Items.Clear();
			_comboSubfolderForSavingReminders.Text = String.Empty;
		}

		private void OnSelectFolderClick(object sender, EventArgs e)
		{
			// Shared by both browse buttons: the target text box comes from the sender's Tag, and
			// any other sender is ignored.
			var textBox = (sender as Control)?.Tag as FlatTextBox;
			if (textBox == null)
            {
                return;
            }

            GuiMethods.SelectFolder(textBox, FindForm());
		}

		private void OnSetInvoiceOutputFolderCheckBoxCheckChanged(object sender, EventArgs e)
		{
			var checkBox = sender as CheckBox;

			// Only toggles editability and the browse button; the path text is kept until Validate
			// clears it.
			_textInvoiceOutputFolder.ReadOnly = !checkBox.Checked;
			_buttonSelectInvoiceOutputFolder.Enabled = checkBox.Checked;
		}

		private void OnSetReminderOutputFolderCheckBoxCheckChanged(object sender, EventArgs e)
		{
			var checkBox = sender as CheckBox;

			_textReminderOutputFolder.ReadOnly = !checkBox.Checked;
			_buttonSelectReminderOutputFolder.Enabled = checkBox.Checked;
		}
	}
}
