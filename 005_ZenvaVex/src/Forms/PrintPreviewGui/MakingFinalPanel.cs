/*
 * Builds a panel where the user picks how an invoice or a reminder is output, as a final or a
 * concept version: printers for the first and follow-on pages, the specification and copies, a
 * folder for a PDF copy, a case subfolder and, when enabled, electronic billing instead of
 * printing. The controls are built once, in OnCreateControl or earlier through ForceCreateControl,
 * and ReadConfiguration then loads the stored defaults into them. The public properties read the
 * user's choices back, and CheckEmailSettings and CheckSaveCopyAsPdfSettings let the caller
 * validate them first. SaveDefaultPrintSettings stores the current choices as new defaults. In
 * reminder mode the specification controls are never created, so those fields stay null.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library;
using ZenvaVex.Forms.SettingsGui.UserSettings;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.PrinterTools;

namespace ZenvaVex.Forms.PrintPreviewGui
{
	/// <summary>
	/// Panel om afdrukken definitieve versie te starten
	/// </summary>
	public class MakingFinalPanel : UriosControl
	{
		/// <summary>
		/// Vertical step between rows, 25 units scaled for the screen's DPI.
		/// </summary>
		readonly int _lineHeight;
		/// <summary>
		/// X position of every printer combo and of the folder textbox. The checkboxes are this
		/// value minus 20 wide, so their labels end before that column.
		/// </summary>
		readonly int _leftMargin;
		/// <summary>
		/// Collects the folder textbox.
		/// </summary>
		EnterControlList _enterList;
		RadioButton _radioPrint;
		RadioButton _radioSendByEmail;
		CheckBox _checkPrintSpecification;
		CheckBox _checkSaveCopyAsPdf;
		CheckBox _checkPrintCopyOfInvoice;
		CheckBox _checkPrintCopyOfSpecification;
		private CheckBox _checkSavePdfToCaseSubFolder;
		private ComboBox _comboSubfolderForSavingPdf;
		PrinterSettingControls _printInvoiceControls;
		PrinterSettingControls _printInvoiceExtraControls;
		PrinterSettingControls _printSpecificationControls;
		PrinterSettingControls _printCopyOfInvoiceControls;
		PrinterSettingControls _printCopyOfSpecificationControls;
		FlatTextBox _textOutputFolder;
		Button _buttonSelectFolder;
		private readonly MakingFinalForm _parent;
		readonly bool _isPrintFinalVersion;
		readonly bool _isOpenedForReminder;
		readonly bool _existingInvoice;
		/// <summary>
		/// Guards against a second build when OnCreateControl runs both from ForceCreateControl and
		/// from the framework.
		/// </summary>
		bool _controlsCreated;
		/// <summary>
		/// When false, the two radio buttons are never created, so printing is the only route and
		/// IsPrintChecked is true.
		/// </summary>
		readonly bool _ebillingOptions = Configuration.Instance.ModuleElectronicBilling || LicenseManager.Instance.ModuleLedes;

		/// <summary>
		/// Default constructor
		/// </summary>
		private MakingFinalPanel()
		{
			// do nothing
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">Opener</param>
		/// <param name="isPrintFinalVersion">Print definitieve versie (anders ontwerpversie)</param>
		/// <param name="isOpenedForReminder">Is geopend voor afdrukken herinnering</param>
		/// <param name="existingInvoice">if true it's an existing final invoice, default is new invoice</param>
		public MakingFinalPanel(MakingFinalForm parent, bool isPrintFinalVersion, bool isOpenedForReminder, bool existingInvoice = false)
		{
			_lineHeight = DpiAwareY(25);
			_leftMargin = DpiAwareX(210);
			_parent = parent;
			_enterList = new EnterControlList();
			_isPrintFinalVersion = isPrintFinalVersion;
			_isOpenedForReminder = isOpenedForReminder;
			_existingInvoice = existingInvoice;
		}

		/// <summary>
		/// Forceer de visualisatie
		/// </summary>
		public void ForceCreateControl()
		{
			// Lets the owner build the controls before the panel is shown, so the properties can
			// be read; the controls are built only once.
			OnCreateControl();
		}

		/// <summary>
		/// Creatie controls
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			if (_controlsCreated)
				return;
			// The flag is set before any control exists, so a nested call cannot build a second
			// set.
			_controlsCreated = true;

			// Title word reused in the row labels, so one layout serves both invoices and
			// reminders.
			string titel = _isOpenedForReminder ? "Herinnering" : "Declaratie";

			// radiobutton : afdrukken en maak pdf (en eventueel email)
			int top = DpiAwareY(15);
			int left = DpiAwareX(15);
			if (_ebillingOptions)
			{
				_radioPrint = GuiMethods.CreateRadioButton("Afdrukken", left, top);
				Controls.Add(_radioPrint);
				top += _lineHeight;

				// radiobutton : email
				_radioSendByEmail = GuiMethods.CreateRadioButton("Elektronisch factureren", left, top);
				// Checking this radio runs the mail settings check at once, which may show a
				// warning. The handler ignores the Yes/No answer.
				_radioSendByEmail.CheckedChanged += (a, c) => { CheckEmailSettings(); };
				Controls.Add(_radioSendByEmail);

				// hint tekst
				top += _y20;
				// Doubling the left offset indents the hint under the radio buttons.
				var label3 = GuiMethods.CreateLabel("(afdrukken indien geen bekend e-mailadres)", left * 2, top);
				Controls.Add(label3);
				top += _lineHeight * 2;
			}

			// radiobutton : afdrukken
			var label1 = GuiMethods.CreateLabel(titel + " afdrukken op", left * 2, top);
			Controls.Add(label1);

			// declaratie printer controls
			_printInvoiceControls = CreatePrinterControls(top);
			top += _lineHeight;

			var label2 = GuiMethods.CreateLabel("Vervolgbladen", left * 2, top);
			Controls.Add(label2);

			// vervolgbladen printer controls
			_printInvoiceExtraControls = CreatePrinterControls(top);

			// specificatie
			if (!_isOpenedForReminder)
			{
				top += _lineHeight;
				_checkPrintSpecification = GuiMethods.CreateCheckBox("Specificatie afdrukken op", left, top, _leftMargin - DpiAwareX(20), _y20);
				// The start state comes from the parent form rather than from the stored settings.
				_checkPrintSpecification.Checked = _parent.IsSpecificationChecked;
				Controls.Add(_checkPrintSpecification);

				// specificatie printer controls
				_printSpecificationControls = CreatePrinterControls(top);
			}

			// checkbox "kopie opslaan als pdf in"
			top += _lineHeight * 2;
			_checkSaveCopyAsPdf = GuiMethods.CreateCheckBox("Kopie opslaan als pdf in", left, top, _leftMargin - DpiAwareX(20), _y20);
			Controls.Add(_checkSaveCopyAsPdf);

			// tekstbox : folder naam
			_textOutputFolder = GuiMethods.CreateTextBox(_leftMargin, top, DpiAwareX(230));
			// Extra height so the textbox and the browse button beside it, which copies this
			// height, line up.
			_textOutputFolder.Height += _y2;
			Controls.Add(_textOutputFolder);
			_enterList.Add(_textOutputFolder);

			// knop selecteer pdf-folder
			_buttonSelectFolder = GuiMethods.CreateButton("Bladeren ...", _textOutputFolder.Right + _x10, top, DpiAwareX(120), Properties.Resources.folder_explore);
			_buttonSelectFolder.Click += OnSelectFolderClick;
			_buttonSelectFolder.Height = _textOutputFolder.Height;
			_buttonSelectFolder.FlatAppearance.BorderSize = 0;
			Controls.Add(_buttonSelectFolder);

			// checkbox "Pdf opslaan in dossiermap"
			top += _lineHeight;
			_checkSavePdfToCaseSubFolder = GuiMethods.CreateCheckBox("Pdf opslaan in dossiermap", left, top, _leftMargin - DpiAwareX(20), _y20);
			// Reminders and invoices keep separate stored choices for saving the PDF to the case
			// folder.
			_checkSavePdfToCaseSubFolder.Checked = Configuration.Instance.GetSettingAsBoolean(_isOpenedForReminder ? "SavePdfRemindersInCaseFolder" : "SavePdfInvoicesInCaseFolder", false);
			Controls.Add(_checkSavePdfToCaseSubFolder);

			// selecteer dossier subdirectory
			_comboSubfolderForSavingPdf = new ComboBox();
			// Placed right after the checkbox, so it starts just past the left margin column.
			_comboSubfolderForSavingPdf.Left = _checkSavePdfToCaseSubFolder.Right + _x5;
			_comboSubfolderForSavingPdf.Top = top;
			_comboSubfolderForSavingPdf.Width = DpiAwareX(360);
			_comboSubfolderForSavingPdf.Sorted = true;

			// Fills the list before the stored name is put in the text. The combo still accepts a
			// stored name that is not among the scanned folders.
			UpdateCaseSubFolderConfiguration();

			_comboSubfolderForSavingPdf.Text = Configuration.Instance.GetSettingAsString(_isOpenedForReminder ? "SubfolderReminders" : "SubfolderInvoices");
			Controls.Add(_comboSubfolderForSavingPdf);

			// kopie afdrukken
			top += _lineHeight;
			_checkPrintCopyOfInvoice = GuiMethods.CreateCheckBox("Kopie " + titel.ToLower() + " afdrukken op", left, top, _leftMargin - DpiAwareX(20), _y20);
			_checkPrintCopyOfInvoice.Checked = Configuration.Instance.GetSettingAsBoolean("PrintingPrintInvoiceCopy", false);
			Controls.Add(_checkPrintCopyOfInvoice);

			// kopie controls
			_printCopyOfInvoiceControls = CreatePrinterControls(top);

			// kopie specificatie
			if (!_isOpenedForReminder)
			{
				top += _lineHeight;
				_checkPrintCopyOfSpecification = GuiMethods.CreateCheckBox("Kopie specificatie afdrukken op", left, top, _leftMargin - DpiAwareX(20), _y20);
				_checkPrintCopyOfSpecification.Checked = Configuration.Instance.GetSettingAsBoolean("PrintingPrintSpecificationCopy", false);
				Controls.Add(_checkPrintCopyOfSpecification);

				// kopie specificatie printer controls
				_printCopyOfSpecificationControls = CreatePrinterControls(top);
			}
			top += _lineHeight * 2;

			// The panel ends after the last row plus two rows of spacing.
			Height = top;
			// The browse button ends at the textbox edge (margin + 230) plus a gap and 120. That
			// is near the printer combo's edge (margin + 360), so the tray and duplex columns
			// start outside the panel until ShowTrayAndDuplexOptions widens it.
			Width = _buttonSelectFolder.Right + _x10;
			// Runs after every printer row has been built and filled with printers, so the stored
			// selections have lists to land in.
			ReadConfiguration();
			if (_isPrintFinalVersion
				&& !_existingInvoice
				&& _radioSendByEmail != null)
			{
				// For a new final invoice, electronic billing is preselected over the Print choice
				// that ReadConfiguration set. This also fires the mail settings check.
				_radioSendByEmail.Checked = true;
			}
		}

		/// <summary>
		/// Controleer of email instellingen gezet zijn
		/// </summary>
		/// <returns>Gaat we ondanks ontbrekende instellingen toch door</returns>
		public bool CheckEmailSettings()
		{
			if (IsSendByEmailChecked)
			{
				string message = Global.CheckMailSettings();
				// An empty message means the settings are complete. Otherwise only a Yes from the
				// user lets the caller go on.
				return string.IsNullOrEmpty(message) || DialogResult.Yes == MessageBox.Show(message, "Ontbrekende e-mailinstellingen",
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			}
			// Printing needs no mail settings.
			return true;
		}

		/// <summary>
		/// Controleer of pdf opslaan instellingen gezet zijn
		/// </summary>
		/// <returns>Gaat wel door</returns>
		public bool CheckSaveCopyAsPdfSettings()
		{
			// No check is needed when no PDF copy was asked for, which includes the case where the
			// checkbox is disabled.
			if (IsSaveCopyAsPdf)
			{
				string folder = _textOutputFolder.Text.Trim();
				if (string.IsNullOrEmpty(folder))
				{
					MessageBox.Show("Selecteer map voor pdf.", "Waarschuwing", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				// Stops with a warning when the folder does not exist or cannot be checked.
				if (!System.IO.Directory.Exists(folder))
				{
					MessageBox.Show("Geselecteerde map voor pdf bestaat niet.", "Waarschuwing", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}

		private void ReadConfiguration()
		{
			// verwerk configuratie afdrukken
			bool moduleBilling = Configuration.Instance.ModuleElectronicBilling;
			if (_radioPrint != null)
			{
				// Print is the default choice. The constructor's caller flow can switch it to
				// electronic billing afterwards.
				_radioPrint.Checked = true;
			}
			PrinterTools.ReadLocalPrinterSetting(_isPrintFinalVersion ? "PrintingFinalInvoice" : "PrintingConceptInvoice", _printInvoiceControls);
			// In concept mode the follow-on pages read the same key as the first pages, so both
			// rows start with the same printer.
			PrinterTools.ReadLocalPrinterSetting(_isPrintFinalVersion ? "PrintingFinalInvoiceExtraPages" : "PrintingConceptInvoice", _printInvoiceExtraControls);
			PrinterTools.ReadLocalPrinterSetting("PrintingCopyInvoice", _printCopyOfInvoiceControls);
			// Reminders have no specification rows to fill.
			if (!_isOpenedForReminder)
			{
				PrinterTools.ReadLocalPrinterSetting(_isPrintFinalVersion ? "PrintingFinalSpecification" : "PrintingConceptSpecification", _printSpecificationControls);
				PrinterTools.ReadLocalPrinterSetting("PrintingCopySpecification", _printCopyOfSpecificationControls);
			}

			// verwerk configuratie pdf aanmaken
			_checkSaveCopyAsPdf.Enabled = moduleBilling;
			_checkSavePdfToCaseSubFolder.Enabled = moduleBilling;
			// This replaces the Enabled value that UpdateCaseSubFolderConfiguration set, so only
			// the billing module decides from here on.
			_comboSubfolderForSavingPdf.Enabled = moduleBilling;
			_textOutputFolder.Text = _isOpenedForReminder ? Configuration.Instance.GetSettingAsString("PdfOutputReminderFolder") : Configuration.Instance.GetSettingAsString("PdfOutputFolder");
			_textOutputFolder.Enabled = moduleBilling;
			// A PDF copy starts checked only when a folder is stored and the billing module allows
			// PDF output.
			_checkSaveCopyAsPdf.Checked = _textOutputFolder.NotEmpty && _textOutputFolder.Enabled;
			_buttonSelectFolder.Enabled = moduleBilling;
		}

		/// <summary>
		/// Lays out one row of three controls: printer at the left margin, tray after it, then
		/// duplex. All share the given top, and each is positioned from the previous one's right
		/// edge plus a gap.
		/// </summary>
		private PrinterSettingControls CreatePrinterControls(int y)
		{
			var controls = new PrinterSettingControls(true);
			controls.PrinterComboBox.Top = y;
			controls.PrinterComboBox.Left = _leftMargin;
			controls.PrinterComboBox.Width = DpiAwareX(360);

			controls.TrayComboBox.Top = y;
			controls.TrayComboBox.Left = controls.PrinterComboBox.Right + _x10;
			controls.TrayComboBox.Width = DpiAwareX(140);

			controls.DuplexCheckBox.Top = y;
			controls.DuplexCheckBox.Left = controls.TrayComboBox.Right + _x10;
			controls.DuplexCheckBox.Width = _x100;
			controls.DuplexCheckBox.Text = "dubbelzijdig";

			Controls.Add(controls.PrinterComboBox);
			Controls.Add(controls.TrayComboBox);
			Controls.Add(controls.DuplexCheckBox);
			PrinterTools.FillComboBoxWithPrinters(controls.PrinterComboBox);
			return controls;
		}

		private void UpdateCaseSubFolderConfiguration()
		{
			// determine which subdirectories can be present
			var rootFolder = Configuration.Instance.GetSettingAsString("SubfolderRootFolder");
			// A blank or whitespace root counts as unconfigured. A configured root that does not
			// exist leaves the list empty but enabled.
			bool isConfigured = !string.IsNullOrWhiteSpace(rootFolder);
			if (isConfigured && System.IO.Directory.Exists(rootFolder))
			{
				var rootDirectoryInfo = new System.IO.DirectoryInfo(rootFolder);
				PopulateSubDirectory(rootFolder, rootDirectoryInfo);
			}

			_comboSubfolderForSavingPdf.Enabled = isConfigured;
		}

		/// <summary>
		/// Walks the tree depth first and adds each subdirectory's path relative to the root.
		/// Children are added before their parent, but the combo is sorted, so the order shown is
		/// alphabetical.
		/// </summary>
		private void PopulateSubDirectory(string rootPath, System.IO.DirectoryInfo directoryInfo)
		{
			System.IO.DirectoryInfo[] subDirectories;
			try
			{
				subDirectories = directoryInfo.GetDirectories();
			}
			catch (UnauthorizedAccessException)
			{
				// A folder whose children cannot be listed adds nothing below it. The folder
				// itself is still added by the loop one level up.
				return;
			}
			foreach (var subDirectory in subDirectories)
			{
				PopulateSubDirectory(rootPath, subDirectory);
				string relativePath = PathTools.RemoveBasePath(subDirectory.FullName, rootPath);
				_comboSubfolderForSavingPdf.Items.Add(relativePath);
			}
		}

		private void OnSelectFolderClick(object sender, EventArgs e)
		{
			// Uses the panel's form as the owner of the folder dialog and writes the choice into
			// the textbox.
			GuiMethods.SelectFolder(_textOutputFolder, FindForm());
		}

		/// <summary>
		/// Moet afgedrukt worden
		/// </summary>
		public bool IsPrintChecked
		{
			// Without the e-billing radio buttons, printing is the only output, so this returns
			// true.
			get { return (_radioPrint == null || _radioPrint.Checked); }
		}

		/// <summary>
		/// Moet er een email verstuurd worden
		/// </summary>
		public bool IsSendByEmailChecked
		{
			// False when the radio buttons were never created.
			get { return _radioSendByEmail != null && _radioSendByEmail.Checked; }
		}

		/// <summary>
		/// Declaratie printinstellingen
		/// </summary>
		public PrinterSettingControls PrintInvoiceSettings
		{
			get { return _printInvoiceControls; }
		}

		/// <summary>
		/// Vervolgbladen printinstellingen
		/// </summary>
		public PrinterSettingControls PrintInvoiceExtraSettings
		{
			get { return _printInvoiceExtraControls; }
		}

		/// <summary>
		/// Specificatie printinstellingen
		/// </summary>
		public PrinterSettingControls PrintSpecificationSettings
		{
			// Null in reminder mode and before the controls are built, as are the other printer
			// setting properties that return a field.
			get { return _printSpecificationControls; }
		}

		/// <summary>
		/// Kopie declaratie printinstellingen
		/// </summary>
		public PrinterSettingControls PrintCopyOfInvoiceSettings
		{
			get { return _printCopyOfInvoiceControls; }
		}

		/// <summary>
		/// Kopie specificatie printinstellingen
		/// </summary>
		public PrinterSettingControls PrintCopyOfSpecificationSettings
		{
			get { return _printCopyOfSpecificationControls; }
		}

		/// <summary>
		/// Moet de specificatie samen met declaratie afgedrukt worden
		/// </summary>
		public bool IsSpecificationChecked
		{
			// False in reminder mode, where the checkbox does not exist.
			get { return _checkPrintSpecification != null && _checkPrintSpecification.Checked; }
		}

		/// <summary>
		/// Moet de kopie declaratie afgedrukt worden
		/// </summary>
		public bool IsCopyInvoiceChecked
		{
			get { return _checkPrintCopyOfInvoice != null && _checkPrintCopyOfInvoice.Checked; }
		}

		/// <summary>
		/// Moet de kopie specificatie afgedrukt worden
		/// </summary>
		public bool IsCopySpecificationChecked
		{
			get { return _checkPrintCopyOfSpecification != null && _checkPrintCopyOfSpecification.Checked; }
		}

		/// <summary>
		/// Pdf output folder
		/// </summary>
		public string PdfOutputFolder
		{
			get
			{
				// Requires a checked and enabled checkbox, but not a non-empty folder. An empty
				// string means no PDF copy.
				if (_checkSaveCopyAsPdf.Checked && _checkSaveCopyAsPdf.Enabled)
				{
					return _textOutputFolder.Text.Trim();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Moet er kopie als PDF gemaakt worden
		/// </summary>
		public bool IsSaveCopyAsPdf
		{
			// Unlike PdfOutputFolder, this also demands a folder name, so an empty textbox means
			// no copy.
			get { return _checkSaveCopyAsPdf.Checked && _checkSaveCopyAsPdf.Enabled && _textOutputFolder.NotEmpty; }
		}

		/// <summary>
		/// Get status of checkbox 'pdf opslaan in dossiermap'
		/// </summary>
		public bool IsSavePdfInCaseFolder
		{
			get { return _checkSavePdfToCaseSubFolder.Checked && _checkSavePdfToCaseSubFolder.Enabled; }
		}

		/// <summary>
		/// Get the case subfolder for saving pdf in case folder
		/// </summary>
		public string PdfCaseSubFolder
		{
			get
			{
				if (_checkSavePdfToCaseSubFolder.Checked && _checkSavePdfToCaseSubFolder.Enabled)
				{
					// The text can be typed in and need not be one of the scanned subfolders.
					return _comboSubfolderForSavingPdf.Text.Trim();
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Moet de specificatie afgedrukt worden
		/// </summary>
		public bool IsPrintSpecificationChecked
		{
			get { return _checkPrintSpecification != null && _checkPrintSpecification.Checked; }
		}

		/// <summary>
		/// Moet er naar papierlade en 2-zijdig gekeken worden
		/// </summary>
		public bool ShowTrayAndDuplexOptions
		{
			get
			{
				// Inferred from the current width: anything more than 50 units past the browse
				// button counts as showing the tray and duplex columns.
				return Width > _buttonSelectFolder.Right + DpiAwareX(50);
			}
			set
			{
				// Ignored until the controls exist.
				if (_buttonSelectFolder == null || _printInvoiceControls.DuplexCheckBox == null)
					return;
				if (value)
				{
					// Widens the panel to the duplex checkbox of the first row. Every row uses the
					// same columns, so all rows show in full.
					Width = _printInvoiceControls.DuplexCheckBox.Right + _x10;
				}
				else
				{
					Width = _buttonSelectFolder.Right + _x10;
				}
			}
		}

		/// <summary>
		/// Sla settings op als defaults
		/// </summary>
		public void SaveDefaultPrintSettings()
		{
			// In reminder mode the specification checkboxes are null, so false is stored for both
			// specification keys.
			Configuration.Instance.SetLocalSetting("PrintingPrintSpecification", IsPrintSpecificationChecked);
			Configuration.Instance.SetLocalSetting("PrintingPrintInvoiceCopy", IsCopyInvoiceChecked);
			Configuration.Instance.SetLocalSetting("PrintingPrintSpecificationCopy", IsCopySpecificationChecked);
			// The PDF folder is stored as an office setting, while the checkbox and printer
			// choices are stored as local settings.
			Configuration.Instance.SetOfficeSetting(_isOpenedForReminder ? "PdfOutputReminderFolder" : "PdfOutputFolder", _textOutputFolder.Text.Trim());
			PrintSettings.SavePrinterAndTrayLocalSetting(_isPrintFinalVersion ? "PrintingFinalInvoice" : "PrintingConceptInvoice", _printInvoiceControls);
			// The follow-on pages key is saved only for the final version.
			if (_isPrintFinalVersion)
				PrintSettings.SavePrinterAndTrayLocalSetting("PrintingFinalInvoiceExtraPages", _printInvoiceExtraControls);
			PrintSettings.SavePrinterAndTrayLocalSetting(_isPrintFinalVersion ? "PrintingFinalSpecification" : "PrintingConceptSpecification", _printSpecificationControls);
			PrintSettings.SavePrinterAndTrayLocalSetting("PrintingCopyInvoice", _printCopyOfInvoiceControls);
			PrintSettings.SavePrinterAndTrayLocalSetting("PrintingCopySpecification", _printCopyOfSpecificationControls);
		}
	}
}
