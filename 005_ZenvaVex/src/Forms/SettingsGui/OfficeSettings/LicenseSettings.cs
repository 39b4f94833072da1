/*
 * Shows installed licenses and the overall license state, lets users import a license file, and
 * lets UberAdmin users remove selected licenses. LicenseGrid lists every valid license from the
 * LicenseManager singleton, one row per license, and rebuilds itself in Requery. LicenseSettings
 * builds the summary labels, the grid and the buttons in OnCreateControl. After any successful add
 * or remove, it calls Requery and RefreshLicenseState so the grid and labels follow the manager's
 * new state. CheckFileAndAddLicense runs a chain of checks on the chosen XML file and stops at the
 * first failure with a message box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Norlania.BusinessLogic;
using Norlania.Library.DataTypes;
using ZenvaVex.Properties;
using UriosCommon;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings
{
    class LicenseGrid : ZenvaVex.GridControls.UriosGrid
    {
        /// <summary>
        /// Column indexes returned by AddColumn; CreateRow uses them to address cells.
        /// </summary>
        readonly int _columnOfficeName;
        readonly int _columnModules;
        readonly int _columnLawyerCount;
        readonly int _columnExpirationDate;

        public LicenseGrid()
        {
            Name = "LicenseGrid";

            _columnOfficeName = AddColumn("Kantoor");
            _columns[_columnOfficeName].WidthType = Norlania.GUI.NorlaniaGridColumn.ColumnWidthType.Fill;
            _columnModules = AddColumn("Modules", DpiAwareX(200));
            _columnLawyerCount = AddColumn("Aant.", DpiAwareX(50));
            _columns[_columnLawyerCount].AlignLeft = false;
            // CreateRow stores counts and dates as strings, so these columns get their own
            // comparers for sorting.
            _columns[_columnLawyerCount].Comparer = Norlania.Library.Comparers.NumericStringComparer.Instance;
            _columnExpirationDate = AddColumn("Vervaldatum", DpiAwareX(75));
            _columns[_columnExpirationDate].Comparer = Norlania.Library.Comparers.DateStringComparer.Instance;

            // Two text lines per row leave room for the module list plus the web app user line
            // that CreateRow may append.
            MaxTextLinesPerRow = 2;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Rows are loaded when the control is created, so the grid is filled without an
            // explicit call from its owner.
            Requery();
        }

        public void Requery()
        {
            // Clearing first means a call after an add or remove rebuilds the rows instead of
            // duplicating them.
            Clear();
            foreach (var license in LicenseManager.Instance.GetAllValidLicenses())
            {
                AddRow(CreateRow(license));
            }
        }

        Norlania.GUI.NorlaniaGridRow CreateRow(License license)
        {
            var row = NewRow();
            // The row Id is the license id, which OnRemoveLicenseClick reads back through
            // GetSelectedRowIds.
            row.Id = license.Id;

            var modules = string.Empty;
            var spacer = string.Empty;
            var webAppUsers = license.MaxWebAppUsers;
            // The spacer is empty for the first module and ", " after that. For example, modules
            // A, B, C give "A, B, C", and no modules give an empty string.
            foreach (var module in license.Modules)
            {
                modules += spacer + module;
                spacer = ", ";
            }
            // Adds a second line only for a positive count. For example, 5 gives the module text,
            // a newline, then "5 webappgebruikers".
            if (webAppUsers > 0)
            {
                modules += Environment.NewLine + string.Format("{0} webappgebruikers", webAppUsers);
            }

            row.SetValue(_columnOfficeName, license.OfficeName);
            row.SetValue(_columnModules, modules);
            row.SetValue(_columnLawyerCount, license.NumberOfFeeEarners.ToString());
            row.SetValue(_columnExpirationDate, Norlania.Library.Converters.NorlaniaToStringConverter.DateToString(license.ExpirationDate));

            return row;
        }

        /// <summary>
        /// Both export hooks return null for this grid.
        /// </summary>
        protected override Norlania.GUI.NorlaniaGridRow GenerateTotalRow(Norlania.GUI.NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override string GenerateHeadLine(Norlania.GUI.NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }
    }

    class LicenseSettings : Norlania.GUI.UriosControl, ISettingPanel
    {
        #region Fields

        LicenseGrid _grid;
        Button _buttonAddLicense;
        Label _labelExpirationDate;
        Label _labelLicenseSize;
        Label _labelLicenseMaxWebAppUsers;
        Label _labelLicenseInfo;

        #endregion

        #region Properties

        public Norlania.GUI.UriosControl Panel
        {
            get { return this; }
        }

        #endregion

        #region Events and Handlers

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // One bold font is shared by all three summary labels.
            var boldFont = new Font(Font, FontStyle.Bold);

            _labelExpirationDate = GuiMethods.CreateLabel(string.Empty, 0, 0);
            _labelExpirationDate.Font = boldFont;
            _labelLicenseSize = GuiMethods.CreateLabel(string.Empty, 0, _y25);
            _labelLicenseSize.Font = boldFont;
            _labelLicenseMaxWebAppUsers = GuiMethods.CreateLabel(string.Empty, 0, _y50);
            _labelLicenseMaxWebAppUsers.Font = boldFont;

            _labelLicenseInfo = new System.Windows.Forms.Label();
            _labelLicenseInfo.AutoSize = false;
            _labelLicenseInfo.Top = DpiAwareY(75);
            _labelLicenseInfo.Height = DpiAwareY(45);
            // The width is taken from this control at creation time; the side anchors then stretch
            // the label with the panel.
            _labelLicenseInfo.Width = Width;
            _labelLicenseInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // Only needs the four labels to exist, because it just sets their text and colour;
            // adding them to Controls afterwards is fine.
            RefreshLicenseState();

            Controls.Add(_labelExpirationDate);
            Controls.Add(_labelLicenseSize);
            Controls.Add(_labelLicenseMaxWebAppUsers);
            Controls.Add(_labelLicenseInfo);

            _grid = new LicenseGrid();
            _grid.Name = "LicenseGrid";
            _grid.Top = DpiAwareY(125);
            _grid.Width = Width;
            _grid.Height = DpiAwareY(200);
            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_grid);

            _buttonAddLicense = GuiMethods.CreateButton("Licentiebestand inlezen", 0, DpiAwareY(345), _x200, Resources.folder_explore);
            _buttonAddLicense.Click += OnAddLicenseClick;
            Controls.Add(_buttonAddLicense);
            // Removal is offered only to UberAdmin, while importing a file is available to anyone
            // who reaches this panel.
            if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.UberAdmin)
            {
                var button = GuiMethods.CreateButton("Verwijderen", _x200, DpiAwareY(345), DpiAwareX(120), Resources.delete);
                button.Click += OnRemoveLicenseClick;
                Controls.Add(button);
            }
        }

        void OnAddLicenseClick(object sender, EventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Urios licentiebestand (*.urioslicense,*.xml)|*.urioslicense;*.xml|Alle bestanden (*.*)|*.*";
            dialog.Title = "Selecteer een licentiebestand";
            var form = FindForm();
            // When there is a containing form, the dialog is shown with it as owner; otherwise it
            // is shown without one.
            var result = (form == null) ? dialog.ShowDialog() : dialog.ShowDialog(form);
            if (result != DialogResult.OK)
            {
                return;
            }

            // The grid and labels are refreshed only when the file passed every check and was
            // added.
            var licenseAdded = CheckFileAndAddLicense(dialog.FileName);
            if (!licenseAdded)
            {
                return;
            }

            _grid.Requery();
            RefreshLicenseState();
        }

        /// <summary>
        /// One selection gets a detailed confirmation naming the office and expiry date. If that
        /// license is no longer found, the view is refreshed instead. Several selections get one
        /// count-based confirmation, and ids the manager no longer returns are skipped silently.
        /// </summary>
        public void OnRemoveLicenseClick(object sender, EventArgs e)
        {
            var licenseIds = _grid.GetSelectedRowIds();
            if (licenseIds.Count == 0)
            {
                MessageBox.Show("Er is geen licentiebestand geselecteerd.", "Geen selectie");
                return;
            }

            if (licenseIds.Count == 1)
            {
                // The count is 1 here, so this loop runs once and serves only to reach the single
                // id.
                foreach (var licenseId in licenseIds)
                {
                    var license = LicenseManager.Instance.GetLicense(licenseId);
                    if (license == null)
                    {
                        MessageBox.Show("Kan het geselecteerde licentiebestand niet vinden.", "Onbekend licentiebestand");
                        _grid.Requery();
                        RefreshLicenseState();
                        return;
                    }

                    var question = "Weet u heel zeker dat u de licentie op naam van '" + license.OfficeName
                        + "' die verloopt op " + DateTools.ToLongDutchDate(license.ExpirationDate, false) + " wilt verwijderen?";
                    if (DialogResult.Yes == MessageBox.Show(question, "Licentie verwijderen", MessageBoxButtons.YesNo))
                    {
                        LicenseManager.Instance.RemoveLicenseFile(license);
                        _grid.Requery();
                        RefreshLicenseState();
                    }
                }
            }
            else
            {
                var question = string.Format("Weet u zeker dat u {0} licenties wilt verwijderen?", licenseIds.Count);
                var result = MessageBox.Show(question, "Licenties verwijderen", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    foreach (var licenseId in licenseIds)
                    {
                        var license = LicenseManager.Instance.GetLicense(licenseId);
                        if (license != null)
                        {
                            LicenseManager.Instance.RemoveLicenseFile(license);
                        }
                    }

                    _grid.Requery();
                    RefreshLicenseState();
                }
            }
        }

        #endregion

        #region Publics

        /// <summary>
        /// Required by ISettingPanel; this panel adds no validation messages.
        /// </summary>
        public void Validate(DataValidation validation)
        {
        }

        public void Save()
        {
            // No save from dit screen. All taken careof during the require.
        }

        /// <summary>
        /// Returns false after a message box if the file is missing, is not loadable XML, fails
        /// VerifyLicense, expired before today, or fails the required-employee check. Only when
        /// every check passes is the XML handed to AddLicenseFile and true returned. The method is
        /// static and uses no instance state.
        /// </summary>
        public static bool CheckFileAndAddLicense(string fileName)
        {
            if (!File.Exists(fileName))
            {
                MessageBox.Show("Kan bestand '" + fileName + "' niet vinden.", "Bestand bestaat niet");
                return false;
            }

            var xml = new XmlDocument();
            // A null resolver keeps Load from resolving external resources, such as DTDs or
            // entities, that the file refers to.
            xml.XmlResolver = null;
            try
            {
                xml.Load(fileName);
            }
            catch (XmlException e)
            {
                MessageBox.Show("Kan het bestand niet laden. Weet u zeker dat u het juiste bestand heeft geselecteerd?"
                                + Environment.NewLine + e.Message);
                return false;
            }

            if (!LicenseManager.Instance.VerifyLicense(xml))
            {
                MessageBox.Show("Het geselecteerde licentiebestand is niet geldig. " +
                                "Mogelijk is het voor een ander product of een andere versie. ",
                                "Ongeldig licentiebestand");
                return false;
            }

            var license = LicenseManager.Instance.CreateLicenseObject(xml);
            // The comparison is strictly earlier than today, so a license that expires today is
            // still accepted.
            if (license.ExpirationDate < DateTime.Today)
            {
                MessageBox.Show(
                    "Het geselecteerde licentiebestand is verlopen. Dit bestand is geldig tot en met "
                    + DateTools.ToLongDutchDate(license.ExpirationDate, false) + ".",
                    "Licentie is verlopen");
                return false;
            }

            if (!LicenseManager.Instance.CheckLicenseForRequiredEmployee(license))
            {
                MessageBox.Show("De licentie is afgegeven voor " + license.OfficeName + " waar de heer / mevrouw "
                    + license.RequiredEmployee + " werkzaam is. Mocht deze advocaat of medewerker niet meer werkzaam zijn op dit " +
                    "kantoor, vraag dan een nieuw licentiebestand bij Urios.");
                return false;
            }

            LicenseManager.Instance.AddLicenseFile(xml);
            return true;
        }

        #endregion

        #region Privates

        /// <summary>
        /// Reads the manager's combined values rather than any single grid row. The date label
        /// turns red once the end date is before today, and stays green otherwise, including on the
        /// end date itself.
        /// </summary>
        void RefreshLicenseState()
        {
            var expirationDate = LicenseManager.Instance.OfficialEndDate;
            _labelExpirationDate.Text = "Vervaldatum licentie: " + DateTools.ToLongDutchDate(expirationDate, false);
            _labelExpirationDate.ForeColor = (expirationDate < DateTime.Today) ? Color.Red : Color.Green;
            _labelLicenseSize.Text = "Maximaal aantal declarabele medewerkers: " + LicenseManager.Instance.MaxNumberOfEmployees;
            _labelLicenseMaxWebAppUsers.Text = "Maximaal aantal webappgebruikers: " + LicenseManager.Instance.MaxWebAppUsers;
            _labelLicenseInfo.Text = "Uw licentie verloopt " + DateTools.ToLongDutchDate(expirationDate, false)
                + ". Rond deze datum ontvangt u van Kernsoft een factuur voor het komende jaar. "
                + "Na ontvangst van de betaling stuurt Kernsoft u een nieuw licentiebestand op. "
                + "Ter overbrugging blijft uw oude licentie een maand extra actief.";
        }

        #endregion

    }
}
