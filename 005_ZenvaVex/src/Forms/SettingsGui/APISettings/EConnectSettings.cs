/*
 * Shows a settings panel for the eVerbinding connection, with fields for consumer key, consumer
 * secret, login e-mail and sender, plus a search button and a test button. The controls are built
 * on the first paint, filled from the configuration, and written back by Save as office settings.
 * The search button asks the service for companies that match the saved office name, town and
 * trade register number. It then offers the matches in a popup menu, and picking one writes that
 * company's id and name into the sender field. The test button checks that VAT and trade register
 * numbers are present for each legal entity and that the login fields are filled, then pings the
 * service with the credentials currently typed in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library;
using EConnectApi;
using EConnectApi.Definitions;
using ZenvaVex.Properties;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.SettingsGui.APISettings
{
    /// <summary>
    /// Settings panel for the eVerbinding credentials; through ISettingPanel the host reaches it
    /// via Panel, Validate and Save.
    /// </summary>
    public class EConnectSettings : Norlania.GUI.UriosControl, ISettingPanel
    {
        /// <summary>
        /// Collects the four text boxes in the order they are laid out; it is created anew in
        /// InitializeControls before the group is built, because CreateEConnectGroup adds to it.
        /// </summary>
        EnterControlList _enterList;
        /// <summary>
        /// Horizontal offset of each text box from the group's inner left edge, so all input boxes
        /// line up in one column to the right of their labels.
        /// </summary>
        readonly int _left;
        /// <summary>
        /// Vertical step between rows; each row in CreateEConnectGroup moves down by this amount.
        /// </summary>
        readonly int _lineHeight;

        FlatTextBox _textEConnectLoginEmail;
        FlatTextBox _textEConnectSender;
        FlatTextBox _textEConnectConsumerKey;
        FlatTextBox _textEConnectConsumerSecret;
        private Button _buttonEConnectSearch;

        public EConnectSettings()
        {
            // Both layout values are computed once here, so that every row and column in
            // CreateEConnectGroup uses the same DPI-scaled spacing.
            _lineHeight = _y25;
            _left = DpiAwareX(110);
        }

        /// <summary>
        /// The controls are built lazily on the first paint rather than in the constructor,
        /// presumably so that Width is known when the group is sized to it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            InitializeControls();
        }

        void InitializeControls()
        {
            // Paint events keep coming; this guard makes sure the controls are built and the
            // configuration is read only once.
            if (_initialized)
                return;

            _enterList = new EnterControlList();

            //eConnect
            Controls.Add(CreateEConnectGroup());

            // Must run after CreateEConnectGroup, because the text box fields are null until the
            // group creates them.
            ReadConfiguration();
            _initialized = true;
        }

        void ReadConfiguration()
        {
            // Each box is filled from its own setting key, and Save writes back to the same four
            // keys.
            _textEConnectConsumerKey.Text = Configuration.Instance.GetSettingAsString("EConnectConsumerKey");
            _textEConnectConsumerSecret.Text = Configuration.Instance.GetSettingAsString("EConnectConsumerSecret");
            _textEConnectLoginEmail.Text = Configuration.Instance.GetSettingAsString("EConnectLoginEmail");
            _textEConnectSender.Text = Configuration.Instance.GetSettingAsString("EConnectSender");
        }

        public void Validate(DataValidation validation)
        {
            if (!_initialized)
                return;
        }

        public void Save()
        {
            // Until the first paint the text boxes do not exist, so returning here avoids writing
            // empty or null values over the stored settings.
            if (!_initialized)
                return;

            // Values are trimmed before storing, so stray spaces typed around a key or e-mail
            // address are not saved.
            Configuration.Instance.SetOfficeSetting("EConnectConsumerKey", _textEConnectConsumerKey.Text.Trim());
            Configuration.Instance.SetOfficeSetting("EConnectConsumerSecret", _textEConnectConsumerSecret.Text.Trim());
            Configuration.Instance.SetOfficeSetting("EConnectLoginEmail", _textEConnectLoginEmail.Text.Trim());
            Configuration.Instance.SetOfficeSetting("EConnectSender", _textEConnectSender.Text.Trim());
        }

        /// <summary>
        /// Hands the host this control itself as the panel to place in the settings screen.
        /// </summary>
        public Norlania.GUI.UriosControl Panel { get { return this; } }

        /// <summary>
        /// Lays out four label and text box rows, then the search button beside the last row and
        /// the test button on a new row; the group's height is derived from the test button's
        /// bottom.
        /// </summary>
        NorlaniaGroupBox CreateEConnectGroup()
        {
            var group = new NorlaniaGroupBox("eVerbinding");
            group.Width = Width;

            int top = group.InnerTop;
            var labelConsumerKey = GuiMethods.CreateLabel("Klant key", group.InnerLeft, top);
            group.Controls.Add(labelConsumerKey);
            _textEConnectConsumerKey = GuiMethods.CreateTextBox(group.InnerLeft + _left, top, _x400);
            group.Controls.Add(_textEConnectConsumerKey);
            _enterList.Add(_textEConnectConsumerKey);

            // Advancing top by one line height per row keeps label and text box on the same
            // baseline within each row.
            top += _lineHeight;
            var labelConsumerSecret = GuiMethods.CreateLabel("Klant geheim", group.InnerLeft, top);
            group.Controls.Add(labelConsumerSecret);
            _textEConnectConsumerSecret = GuiMethods.CreateTextBox(group.InnerLeft + _left, top, _x400);
            group.Controls.Add(_textEConnectConsumerSecret);
            _enterList.Add(_textEConnectConsumerSecret);

            top += _lineHeight;
            var labelLoginEmail = GuiMethods.CreateLabel("Login e-mailadres", group.InnerLeft, top);
            group.Controls.Add(labelLoginEmail);
            _textEConnectLoginEmail = GuiMethods.CreateTextBox(group.InnerLeft + _left, top, _x400);
            group.Controls.Add(_textEConnectLoginEmail);
            _enterList.Add(_textEConnectLoginEmail);

            top += _lineHeight;
            var labelSender = GuiMethods.CreateLabel("Verzender", group.InnerLeft, top);
            group.Controls.Add(labelSender);
            _textEConnectSender = GuiMethods.CreateTextBox(group.InnerLeft + _left, top, _x400);
            group.Controls.Add(_textEConnectSender);
            _enterList.Add(_textEConnectSender);

            // Placed just right of the sender box on the same row and given its height, so it
            // reads as part of that field.
            _buttonEConnectSearch = GuiMethods.CreateButton("Zoek", _textEConnectSender.Right + _x5, top, DpiAwareX(70), Resources.find);
            _buttonEConnectSearch.Height = _textEConnectSender.Height;
            _buttonEConnectSearch.FlatAppearance.BorderSize = 0;
            _buttonEConnectSearch.Padding = new Padding(0);
            _buttonEConnectSearch.MouseClick += OnEConnectSearchClick;
            group.Controls.Add(_buttonEConnectSearch);

            top += _lineHeight;
            var buttonTestEConnect = GuiMethods.CreateButton(this.Text = "Test login", group.InnerLeft, top, _x200, Resources.user_gray);
            buttonTestEConnect.Click += OnTestEConnectClick;
            group.Controls.Add(buttonTestEConnect);
            // The group grows to just below the last control, with a small margin.
            group.Height = buttonTestEConnect.Bottom + _y10;

            return group;
        }

        /// <summary>
        /// Collects every problem into one DataValidation and shows them together. After that it
        /// pings the service; any exception from the checks, the display or the ping is shown as
        /// its message text.
        /// </summary>
        void OnTestEConnectClick(object sender, EventArgs e)
        {
            try
            {
                var validation = new DataValidation();

                // The legal structure decides which entities must carry VAT and trade register
                // numbers: the office itself, every employee, or every company.
                var legalStructure = Configuration.Instance.GetCompanyStructure();
                switch (legalStructure)
                {
                    case Configuration.CompanyStructure.SinglePerson:
                        TestVatAndKvKNumbers(legalStructure, Office.Instance, validation);
                        break;

                    case Configuration.CompanyStructure.IndependentPersons:
                        // For multi-entity structures a Stop message is added first, yet each
                        // employee is still checked, so the user sees all missing numbers at once.
                        validation.AddMessage("De eVerbinding-koppeling accepteert nu alleen het verzenden van declaraties vanuit één entiteit. Bij het Kantoor > Rechtsvorm heeft u aangegeven dat uw kantoor uit meerdere entiteiten bestaat. ", DataValidationEnumeration.Stop);
                        var employees = new EmployeeList();
                        employees.ReadAll();
                        foreach (var employee in employees)
                        {
                            TestVatAndKvKNumbers(legalStructure, employee, validation);
                        }
                        break;

                    case Configuration.CompanyStructure.BusinessCompany:
                        validation.AddMessage("De eVerbinding-koppeling accepteert nu alleen het verzenden van declaraties vanuit één entiteit. Bij het Kantoor > Rechtsvorm heeft u aangegeven dat uw kantoor uit meerdere entiteiten bestaat. ", DataValidationEnumeration.Stop);
                        var companies = new CompanyList();
                        companies.ReadAll();
                        foreach (var company in companies)
                        {
                            TestVatAndKvKNumbers(legalStructure, company, validation);
                        }

                        break;
                }

                //test of loginoptions zijn ingevoerd
                if (string.IsNullOrWhiteSpace(_textEConnectLoginEmail.Text))
                {
                    // Missing login e-mail or sender only adds Info messages; the ping below still
                    // runs with whatever is in the boxes.
                    validation.AddMessage("U moet uw loginnaam voor eVerbinding invoeren.", DataValidationEnumeration.Info);
                }

                if (string.IsNullOrWhiteSpace(_textEConnectSender.Text))
                {
                    validation.AddMessage("U moet uw eVerbinding bedrijfs-id als afzender invoeren.", DataValidationEnumeration.Info);
                }

                // Shown before the ping, so the validation findings appear ahead of the success
                // box or the ping's error text.
                validation.ShowMessages();

                //test login
                GetEConnectClient().Ping();

                // Reached only when Ping returns without throwing.
                MessageBox.Show("Login succesvol.", "eVerbinding");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Built from the live text box contents, not the saved settings, so a test or search uses
        /// edits that have not been saved yet; the sender field is not part of the client config.
        /// </summary>
        EConnectClient GetEConnectClient()
        {
            return new EConnectClient(
                new EConnectClientConfigBase
                {
                    ConsumerKey = _textEConnectConsumerKey.Text.Trim(),
                    ConsumerSecret = _textEConnectConsumerSecret.Text.Trim(),
                    RequesterId = _textEConnectLoginEmail.Text.Trim(),
                });
        }

        /// <summary>
        /// Adds an Info message for a blank VAT number and another for a blank trade register
        /// number on the given entity. The wording of the hint depends on where that entity is
        /// edited.
        /// </summary>
        void TestVatAndKvKNumbers(Configuration.CompanyStructure legalStructure, ILetterSender sender, DataValidation validation)
        {
            // The template takes {0} as the field name and {1} as the entity's FullName. The
            // single-person text has no {1}, so the name is ignored there. For example, for a
            // company with no KvK number the message ends with "dubbelklik op onderneming
            // <FullName>. Vul veld KvK-nummer in."
            string message = "Om de eVerbinding-koppeling te kunnen gebruiken moet u uw {0} invoeren. ";
            switch (legalStructure)
            {
                case Configuration.CompanyStructure.SinglePerson:
                    message += "Dit doet u bij Kantoor > Naam en adres in het veld {0}.";
                    break;

                case Configuration.CompanyStructure.IndependentPersons:
                    message += "Ga naar Kantoor > Medewerkers, dubbelklik op medewerker {1}, en ga naar tabje Ondernemer. Vul veld {0} in.";
                    break;

                case Configuration.CompanyStructure.BusinessCompany:
                    message += "Ga naar Kantoor > Rechtsvorm, dubbelklik op onderneming {1}. Vul veld {0} in.";
                    break;
            }

            // Whitespace-only values count as missing, the same as null or empty.
            if (string.IsNullOrWhiteSpace(sender.VatNumber))
            {
                validation.AddMessage(string.Format(message, "Btw-nummer", sender.FullName), DataValidationEnumeration.Info);
            }

            if (string.IsNullOrWhiteSpace(sender.TradeRegisterNumber))
            {
                validation.AddMessage(string.Format(message, "KvK-nummer", sender.FullName), DataValidationEnumeration.Info);
            }
        }

        /// <summary>
        /// Looks up the office in the eVerbinding directory using the saved office settings, not
        /// the panel's fields. It shows the matches as a popup menu at the click point, and the
        /// hourglass is released in finally whatever the outcome.
        /// </summary>
        void OnEConnectSearchClick(object sender, MouseEventArgs e)
        {
            try
            {
                MainForm.Instance.SetHourglass();

                var client = GetEConnectClient();
                // The ping comes first, so bad credentials fail with its error before any search
                // is sent.
                client.Ping();

                // Name, town and trade register number come from the office settings, and the
                // country is fixed to NL.
                var requestData = new SearchCompany
                {
                    City = Configuration.Instance.GetSettingAsString("OfficeTown"),
                    CompanyName = Configuration.Instance.GetSettingAsString("OfficeName"),
                    KvkNumber = Configuration.Instance.GetSettingAsString("OfficeTradeRegisterNumber"),
                    CountryCode = "NL",
                };
                // Caps the result list, so the popup menu holds at most 10 entries.
                requestData.Limit = 10;
                var responseData = client.SearchCompany(requestData);

                // Both a null response and a null company list mean no match; the message repeats
                // the criteria used and points out a missing KvK number, since that helps the
                // service find the company.
                if (responseData == null || responseData.Companies == null)
                {
                    var message = "Geen bedrijf gevonden met zoekcriteria:" + Environment.NewLine + Environment.NewLine;
                    message += "\tBedrijfsnaam: " + requestData.CompanyName + Environment.NewLine;
                    message += "\tKvK-nummer: " + requestData.KvkNumber + Environment.NewLine;
                    message += "\tStad: " + requestData.City + Environment.NewLine;
                    message += "\tLand: " + requestData.CountryCode + Environment.NewLine;
                    message += Environment.NewLine;
                    if (string.IsNullOrWhiteSpace(requestData.KvkNumber))
                    {
                        message += "U heeft geen KvK-nummer ingegeven. Het invullen van het KvK-nummer zorgt er voor dat eVerbinding het bedrijf kan vinden.";
                    }
                    MessageBox.Show(message, "eVerbinding kan dit bedrijf niet vinden. Vul uw bedrijfsgegevens in op het instellingenscherm Kantoor > Naam en adres");
                    return;
                }

                // One menu item per returned company, with the company object kept in Tag for the
                // click handler.
                var contextMenu = new ContextMenu();

                foreach (EConnectApi.Definitions.Company user in responseData.Companies)
                {
                    var menuItem = new MenuItem(user.CompanyName)
                    {
                        Tag = user,
                    };
                    // The handler captures client and menuItem, so the same client is used for the
                    // follow-up lookup after this method has returned and the hourglass has been
                    // released.
                    menuItem.Click += (object a, EventArgs c) =>
                    {
                        try
                        {
                            string entityId = ((EConnectApi.Definitions.Company)menuItem.Tag).EntityId;
                            var responseDataEnquire = client.EnquireCompany(new EnquireCompany { EntityId = entityId });
                            // The sender box gets the entity id and company name separated by a
                            // space, such as "42 Name" for EntityId 42; errors from this lookup
                            // are shown in their own box.
                            _textEConnectSender.Text = responseDataEnquire.EntityId + " " + responseDataEnquire.CompanyName;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };

                    contextMenu.MenuItems.Add(menuItem);
                }

                // An empty but non-null company list adds no items, so in that case nothing is
                // shown at all: no menu and no message.
                if (contextMenu.MenuItems.Count > 0)
                {
                    contextMenu.Show((Control)sender, new Point(e.X, e.Y));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every path, including the early return when nothing is found and any
                // exception.
                MainForm.Instance.ReleaseHourglass();
            }
        }
    }
}
