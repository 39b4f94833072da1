/*
 * Builds a settings panel for choosing and configuring the database connection: Microsoft SQL
 * Server, MySQL or the Urios Cloud Database. Each backend has its own field panel, and all three
 * sit at the same position under a row of radio buttons. OnCreateControl builds every panel, fills
 * it from LocalConfig and the active DataCommandFactory backend, and then sets the initialized
 * flag that Validate and Save check before they touch any field. Validate test-connects with the
 * selected backend's values. Save writes those values into LocalConfig and DataCommandFactory, and
 * exits the application when the connection string changed. For the cloud database, an optional
 * group rates a new password, runs a SET PASSWORD statement on the server, stores the new
 * credentials and exits.
 */
namespace ZenvaVex.Forms.SettingsGui.Advanced
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using Norlania.BusinessLogic;
    using Norlania.DataAccess.Crypto;
    using Norlania.DataAccess.DataCommands;
    using Norlania.GUI;
    using UriosCommon;
    using UriosCommon.BusinessLayer;

    /// <summary>
    /// Validate, Save and Panel are the public entry points; Validate and Save do nothing until
    /// OnCreateControl has run Init and ReadConfiguration.
    /// </summary>
    internal class ServerSettings : UriosControl, ISettingPanel
    {
        /// <summary>
        /// Prefilled as the MS SQL user name and also as the MySQL database name.
        /// </summary>
        public const string DEFAULT_USER_NAME = "urios2";
        /// <summary>
        /// Prefilled into the MS SQL password box; ReadConfiguration overwrites it when Microsoft
        /// SQL Server is the configured backend.
        /// </summary>
        public const string DEFAULT_USER_PASSWORD = "<default-password>";

        /// <summary>
        /// Read only once, when the cloud panel is built during OnCreateControl, so it must be set
        /// before the control is created. When it is false, the change-password group and its
        /// fields are never created and stay null.
        /// </summary>
        public bool ShowChangePassword = true;
        /// <summary>
        /// When false, GetServerVersion returns an empty string without querying, and the version
        /// labels are hidden.
        /// </summary>
        public bool ShowServerVersion;

        /// <summary>
        /// Single character classes used by GetPasswordStrength; the concatenations below are
        /// compile-time constants forming the allowed set that ContainsInvalidCharacters checks.
        /// </summary>
        public const string _capitals = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public const string _lower = "abcdefghijklmnopqrstuvwxyz";
        public const string _digits = "0123456789";
        public const string _alphanumeric = _capitals + _lower + _digits;
        /// <summary>
        /// Holds the same characters that the unsupported-character message in
        /// OnChangeCloudPasswordClick lists.
        /// </summary>
        public const string _special = "!@#$%^&*?_~-,.(){}[]/<>+=";
        public const string _supportedCharacters = _alphanumeric + _special;

        /// <summary>
        /// Values 1 to 5 equal the score from GetPasswordStrength, which casts the score straight
        /// to this enum. Blank is returned only for an empty password.
        /// </summary>
        private enum PasswordStrength
        {
            Blank       = 0,
            VeryWeak    = 1,
            Weak        = 2,
            Medium      = 3,
            Strong      = 4,
            VeryStrong  = 5,
        }

        /// <summary>
        /// Evaluated once, at construction. When true, a notice is shown above the panels and every
        /// top-level panel is disabled.
        /// </summary>
        private readonly bool _isConfigFileReadOnly = LocalConfig.Instance.IsConfigFileReadOnly();

        /// <summary>
        /// Vertical step between rows inside each backend panel.
        /// </summary>
        private int _lineHeight;

        private Panel _panelSelectServer;
        private RadioButton _radioMicrosoftSql;
        private RadioButton _radioMySql;
        private RadioButton _radioUriosCloudDatabase;
        private CheckBox _checkMsSqlShowPassword;
        private CheckBox _checkMySqlShowPassword;

        private Panel _panelMicrosoftSql;
        private RadioButton _radioWindowsAuthorization;
        private RadioButton _radioSqlAuthorization;
        private FlatTextBox _textMsSqlServer;
        private FlatTextBox _textMsSqlDatabase;
        private FlatTextBox _textMsSqlUserName;
        private FlatTextBox _textWindowsUserName;
        private Label _labelMsSqlPassword;
        private FlatTextBox _textMsSqlPassword;
        private Label _labelSqlServerVersion;

        private Panel _panelUriosCloudDatabase;
        private FlatTextBox _textCloudUserName;
        private FlatTextBox _textCloudPassword;

        private FlatTextBox _textCurrentCloudPassword;
        private FlatTextBox _textNewCloudPassword;
        private FlatTextBox _textNewCloudPasswordConfirm;
        private Label _labelNewPasswordStrength;
        private Button _buttonChangeCloudPassword;

        private Panel _panelMySql;
        private FlatTextBox _textMySqlServer;
        private FlatTextBox _textMySqlDatabase;
        private FlatTextBox _textMySqlUserName;
        private FlatTextBox _textMySqlPassword;
        private FlatTextBox _textMySqlPort;
        private Label _labelMySqlVersion;

        private NorlaniaGroupBox _groupChangeCloudPassword;
        /// <summary>
        /// Running Y offset for the top-level children. It is set below the read-only notice, then
        /// below the selector panel, and then used as the Top of all three backend panels, which
        /// therefore overlap with only one shown.
        /// </summary>
        private int _top;

        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.CreateControl()" /> method.
        /// </summary>
        protected override void OnCreateControl()
        {
            // Init must run before ReadConfiguration, which fills the controls Init creates. The
            // flag is set last, so Save and Validate ignore calls made before the controls exist.
            base.OnCreateControl();

            this.Init();
            this.ReadConfiguration();

            _initialized = true;
        }

        private void Init()
        {
            _lineHeight = _y25;

            if (_isConfigFileReadOnly)
            {
                // The notice is a label, not a Panel, so it stays enabled while the panels below
                // it are disabled.
                var labelMessage = GuiMethods.CreateLabel(
                  "Het configuratiebestand config.xml is een alleen-lezen-bestand. U kunt derhalve deze instellingen niet zelf wijzigen.",
                  0, 0);
                this.Controls.Add(labelMessage);
                _top = labelMessage.Bottom;
            }

            // The selector is added first because it advances _top to its own bottom, and the
            // three backend panels then use that as their Top.
            this.Controls.Add(this.CreatePanelSelectServer());
            this.Controls.Add(this.CreatePanelMsSql());
            this.Controls.Add(this.CreatePanelMySql());
            this.Controls.Add(this.CreatePanelUriosCloudDb());

            if (_isConfigFileReadOnly)
            {
                // Only direct children that are Panels are disabled; disabling a panel also
                // disables the controls inside it.
                foreach (var panel in this.Controls.Cast<Control>()
                                              .Where(control => control is Panel).Cast<Panel>())
                {
                    panel.Enabled = false;
                }
            }
        }

        private Panel CreatePanelSelectServer()
        {
            _panelSelectServer = new Panel
            {
                Width = this.ClientSize.Width,
                Top = _top,
            };

            // Initial checks mirror the active configuration. Cloud outranks MySQL because Save
            // runs the cloud database on the MySQL backend. Radio buttons in one container are
            // mutually exclusive.
            _radioMicrosoftSql = GuiMethods.CreateRadioButton("Microsoft SQL Server", _x130, 0);
            _radioMicrosoftSql.Checked = DataCommandFactory.Instance.IsMicrosoftSQL;
            _radioMySql = GuiMethods.CreateRadioButton("MySQL", _x130, _radioMicrosoftSql.Bottom + _y5);
            _radioMySql.Checked = DataCommandFactory.Instance.IsMySQL && !LocalConfig.Instance.UseUriosCloudDatabase;
            _radioUriosCloudDatabase = GuiMethods.CreateRadioButton("Urios Cloud Database", _x130, _radioMySql.Bottom + _y5);
            _radioUriosCloudDatabase.Checked = LocalConfig.Instance.UseUriosCloudDatabase;

            _panelSelectServer.Controls.Add(_radioMicrosoftSql);
            _panelSelectServer.Controls.Add(_radioMySql);
            _panelSelectServer.Controls.Add(_radioUriosCloudDatabase);

            _panelSelectServer.Height = _radioUriosCloudDatabase.Bottom + _y5;
            _top = _panelSelectServer.Bottom;

            // Handlers are attached only after the initial Checked values are set, because
            // ShowDatabaseSettingsPanel touches the backend panels, and those are created after
            // this method.
            _radioMicrosoftSql.CheckedChanged += this.OnSelectServerCheckedChanged;
            _radioMySql.CheckedChanged += this.OnSelectServerCheckedChanged;
            _radioUriosCloudDatabase.CheckedChanged += this.OnSelectServerCheckedChanged;

            return _panelSelectServer;
        }

        private Panel CreatePanelMsSql()
        {
            _panelMicrosoftSql = new Panel();
            // Hidden at creation; ShowDatabaseSettingsPanel reveals whichever backend is selected.
            _panelMicrosoftSql.Hide();
            _panelMicrosoftSql.Width = this.ClientSize.Width;
            _panelMicrosoftSql.Top = _top;

            int nextTop = 0;

            var labelServer = GuiMethods.CreateLabel("SQL Server", 0, nextTop);
            _textMsSqlServer = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            // Default values, overwritten by ReadConfiguration when this backend is the configured
            // one.
            _textMsSqlServer.Text = Environment.MachineName + @"\URIOS_SQL2012";
            _panelMicrosoftSql.Controls.Add(labelServer);
            _panelMicrosoftSql.Controls.Add(_textMsSqlServer);
            nextTop += _lineHeight;
            var labelDatabaseName = GuiMethods.CreateLabel("Database", 0, nextTop);
            _textMsSqlDatabase = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _textMsSqlDatabase.Text = "Urios2";
            _panelMicrosoftSql.Controls.Add(labelDatabaseName);
            _panelMicrosoftSql.Controls.Add(_textMsSqlDatabase);
            nextTop += _lineHeight;
            var labelVerbinding = GuiMethods.CreateLabel("Verbinding", 0, nextTop);
            _radioWindowsAuthorization = GuiMethods.CreateRadioButton("Windows Authenticatie", _x130, nextTop);
            _radioWindowsAuthorization.CheckedChanged += OnRadioMsSqlAuthorizationCheckedChanged;
            _panelMicrosoftSql.Controls.Add(labelVerbinding);
            _panelMicrosoftSql.Controls.Add(_radioWindowsAuthorization);
            nextTop += _lineHeight;
            _radioSqlAuthorization = GuiMethods.CreateRadioButton("SQL Authenticatie", _x130, nextTop);
            _radioSqlAuthorization.CheckedChanged += OnRadioMsSqlAuthorizationCheckedChanged;
            _panelMicrosoftSql.Controls.Add(_radioSqlAuthorization);
            nextTop += _lineHeight;

            var labelUserName = GuiMethods.CreateLabel("Gebruiker", 0, nextTop);
            _panelMicrosoftSql.Controls.Add(labelUserName);
            // The SQL user box and the read-only Windows account box below share one position;
            // OnRadioMsSqlAuthorizationCheckedChanged shows exactly one of them.
            _textMsSqlUserName = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _textMsSqlUserName.Text = ServerSettings.DEFAULT_USER_NAME;
            _panelMicrosoftSql.Controls.Add(_textMsSqlUserName);

            _textWindowsUserName = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _textWindowsUserName.ReadOnly = true;
            _textWindowsUserName.Text = Environment.MachineName + @"\" + Environment.UserName;
            _panelMicrosoftSql.Controls.Add(_textWindowsUserName);
            nextTop += _lineHeight;

            _labelMsSqlPassword = GuiMethods.CreateLabel("Wachtwoord", 0, nextTop);
            _textMsSqlPassword = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _textMsSqlPassword.TextBox.UseSystemPasswordChar = true;
            _textMsSqlPassword.Text = ServerSettings.DEFAULT_USER_PASSWORD;
            _panelMicrosoftSql.Controls.Add(_labelMsSqlPassword);
            _panelMicrosoftSql.Controls.Add(_textMsSqlPassword);
            _checkMsSqlShowPassword = GuiMethods.CreateCheckBox("wachtwoord tonen", _textMsSqlPassword.Right + _x15,
              nextTop);
            // Unmasks the password while the box is checked and masks it again when unchecked.
            _checkMsSqlShowPassword.CheckedChanged += (s, e) => { _textMsSqlPassword.TextBox.UseSystemPasswordChar = !_checkMsSqlShowPassword.Checked; };
            _panelMicrosoftSql.Controls.Add(_checkMsSqlShowPassword);
            nextTop += _lineHeight;

            // A fixed wide box five rows tall, with AutoSize off, so that the possibly multi-line
            // result of SELECT @@version has room.
            _labelSqlServerVersion = GuiMethods.CreateLabel(String.Empty, _x100, nextTop);
            _labelSqlServerVersion.Height = _labelSqlServerVersion.Height * 5;
            _labelSqlServerVersion.Width = 10 * _x200;
            _labelSqlServerVersion.AutoSize = false;
            _panelMicrosoftSql.Controls.Add(_labelSqlServerVersion);

            // Set last, after every control the handler toggles exists. The change fires
            // OnRadioMsSqlAuthorizationCheckedChanged, which hides the Windows user box for the
            // default SQL authentication.
            _radioSqlAuthorization.Checked = true;
            _panelMicrosoftSql.Height = _labelSqlServerVersion.Bottom + _y5;
            return _panelMicrosoftSql;
        }

        private Panel CreatePanelUriosCloudDb()
        {
            _panelUriosCloudDatabase = new Panel();
            _panelUriosCloudDatabase.Hide();
            _panelUriosCloudDatabase.Width = this.ClientSize.Width;
            _panelUriosCloudDatabase.Top = _top;

            int nextTop = 0;

            var labelUserName = GuiMethods.CreateLabel("Gebruiker", 0, nextTop);
            _textCloudUserName = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _panelUriosCloudDatabase.Controls.Add(labelUserName);
            _panelUriosCloudDatabase.Controls.Add(_textCloudUserName);
            nextTop += _lineHeight;

            var labelPassword = GuiMethods.CreateLabel("Wachtwoord", 0, nextTop);
            _textCloudPassword = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _textCloudPassword.TextBox.UseSystemPasswordChar = true;
            _panelUriosCloudDatabase.Controls.Add(labelPassword);
            _panelUriosCloudDatabase.Controls.Add(_textCloudPassword);

            // The group is built only when the configuration already uses the cloud database at
            // creation time. Selecting the cloud radio later shows just the user name and
            // password.
            if (LocalConfig.Instance.UseUriosCloudDatabase && ShowChangePassword)
            {
                // Skips one empty row before the group.
                nextTop += 2 * _lineHeight;
                _groupChangeCloudPassword = new NorlaniaGroupBox("Wachtwoord wijzigen")
                {
                    Width = this.Width,
                    Top = nextTop,
                };
                _panelUriosCloudDatabase.Controls.Add(_groupChangeCloudPassword);
                // Rows inside the group start at its InnerTop and step by _lineHeight.
                int top = _groupChangeCloudPassword.InnerTop;

                var labelCurrentPassword = GuiMethods.CreateLabel("Huidig wachtwoord", _x5, top);
                _textCurrentCloudPassword = GuiMethods.CreateTextBox(_x130, top, _x200);
                _textCurrentCloudPassword.TextBox.UseSystemPasswordChar = true;
                // All three password boxes share this handler, so the strength label and the
                // button state are recomputed whichever box changes.
                _textCurrentCloudPassword.TextChanged += OnNewCloudPasswordTextChanged;
                _groupChangeCloudPassword.Controls.Add(labelCurrentPassword);
                _groupChangeCloudPassword.Controls.Add(_textCurrentCloudPassword);
                top += _lineHeight;

                var labelNewPassword = GuiMethods.CreateLabel("Nieuw wachtwoord", _x5, top);
                _textNewCloudPassword = GuiMethods.CreateTextBox(_x130, top, _x200);
                _textNewCloudPassword.TextBox.UseSystemPasswordChar = true;
                _textNewCloudPassword.TextChanged += OnNewCloudPasswordTextChanged;
                _groupChangeCloudPassword.Controls.Add(labelNewPassword);
                _groupChangeCloudPassword.Controls.Add(_textNewCloudPassword);
                _labelNewPasswordStrength = GuiMethods.CreateLabel("", _textNewCloudPassword.Right + _x20, top);
                _labelNewPasswordStrength.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
                _groupChangeCloudPassword.Controls.Add(_labelNewPasswordStrength);
                top += _lineHeight;

                var labelConfirmPassword = GuiMethods.CreateLabel("Herhaal wachtwoord", _x5, top);
                _textNewCloudPasswordConfirm = GuiMethods.CreateTextBox(_x130, top, _x200);
                _textNewCloudPasswordConfirm.TextBox.UseSystemPasswordChar = true;
                _textNewCloudPasswordConfirm.TextChanged += OnNewCloudPasswordTextChanged;
                _groupChangeCloudPassword.Controls.Add(labelConfirmPassword);
                _groupChangeCloudPassword.Controls.Add(_textNewCloudPasswordConfirm);
                top += _lineHeight;

                _buttonChangeCloudPassword = GuiMethods.CreateButton("Wijzig wachtwoord", _x130, top, _x130);
                _buttonChangeCloudPassword.BackColor = NorlaniaColors.OkGreen;
                _buttonChangeCloudPassword.Click += this.OnChangeCloudPasswordClick;
                // Starts disabled; OnNewCloudPasswordTextChanged enables it once the inputs
                // qualify.
                _buttonChangeCloudPassword.Enabled = false;
                _groupChangeCloudPassword.Controls.Add(_buttonChangeCloudPassword);
                _groupChangeCloudPassword.Height = _buttonChangeCloudPassword.Bottom + _y5;


                // Panel height follows whichever content was built: the group's bottom here, and
                // the password box's bottom otherwise.
                _panelUriosCloudDatabase.Height = _groupChangeCloudPassword.Bottom + _y5;
            }
            else
            {
                _panelUriosCloudDatabase.Height = _textCloudPassword.Bottom + _y5;
            }

            return _panelUriosCloudDatabase;
        }

        /// <summary>
        /// Runs checks in order, and each failure shows a message and returns. The checks are:
        /// unsupported characters in the new password, a login with the current password, new equal
        /// to current, and confirmation differing from new. A Yes/No prompt follows, and only a Yes
        /// changes the password on the server.
        /// </summary>
        private void OnChangeCloudPasswordClick(object sender, EventArgs e)
        {
            if (ContainsInvalidCharacters(_textNewCloudPassword.Text))
            {
                MessageBox.Show(
                  "U heeft een niet ondersteund karakter ingevoerd. U kunt gebruik maken van letters (a-z, A-Z), " +
                  "cijfers (0-9) en de speciale karakters !@#$%^&*?_~-,.(){}[]/<>+=");
                return;
            }

            string errorMessage;
            // Opens a test connection with the cloud user name and the typed current password, so
            // the change requires that password to actually log in.
            if (!DataCommandFactory.TestUriosCloudDbConnectionString(_textCloudUserName.Text, _textCurrentCloudPassword.Text, out errorMessage))
            {
                MessageBox.Show("Kan niet inloggen op de database met het huidige wachtwoord dat u heeft ingevuld.");
                return;
            }

            if (_textCurrentCloudPassword.Text.Equals(_textNewCloudPassword.Text))
            {
                MessageBox.Show("U moet een nieuw wachtwoord invoeren. U heeft nu voor 'Nieuw' en 'Huidig' hetzelfde wachtwoord ingevuld.");
                return;
            }

            if (!_textNewCloudPassword.Text.Equals(_textNewCloudPasswordConfirm.Text))
            {
                MessageBox.Show("Het herhaalde wachtwoord is niet gelijk aan het eerste ingevoerde wachtwoord. U heeft nu voor 'Huidig' een ander wachtwoord ingevuld voor 'Nieuw'.");
                return;
            }

            if (MessageBox.Show(
                  "Weet u zeker dat u het wachtwoord wilt wijzigen? Als u dit doet kunnen alleen gebruikers die het nieuwe wachtwoord weten in Urios. Alle gebruikers moeten Urios opnieuw opstarten.",
                  "Wijzig wachtwoord", MessageBoxButtons.YesNo,
                  MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {

                // Chooses the statement form from the version string. For example, a version
                // starting with "5." or containing "MariaDB" selects the PASSWORD() wrapper. When
                // ShowServerVersion is false the string is empty, neither test matches, and the
                // plain form is used.
                string serverVersion = GetServerVersion();
                string commandText = string.Empty;
                
                if(serverVersion.StartsWith("5.") || serverVersion.Contains("MariaDB"))
                {
                    commandText = "SET PASSWORD = PASSWORD({0})";
                }
                else
                {
                    commandText = "SET PASSWORD = {0}";
                }

                // The new password goes through ConvertToSqlValue before string.Format places it
                // in the statement text.
                commandText = string.Format(commandText, DataCommandFactory.Instance.ConvertToSqlValue(_textNewCloudPassword.Text, false));
                DataCommandFactory.Instance.ExecuteCommand(commandText, true);
                // Updating the visible password box keeps it equal to the connection string stored
                // two lines below, so a later Save writes the new password and not the old one.
                _textCloudPassword.Text = _textNewCloudPassword.Text;
                Configuration.Instance.SetOfficeSetting("OfficeLastPasswordChange", DateTime.Now);
                LocalConfig.Instance.SetUriosCloudDatabaseConnectionString(_textCloudUserName.Text, _textNewCloudPassword.Text);
                MessageBox.Show("Het wachtwoord is gewijzigd. Alle Urios-gebruikers dienen Urios opnieuw op te starten en in te loggen.",
                  "Wachtwoord gewijzigd", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // The application is closed right after the change, matching the restart message
                // shown to the user.
                Application.Exit();
            }
        }

        private void OnNewCloudPasswordTextChanged(object sender, EventArgs e)
        {
            // One rating drives both the label text and colour and whether the button is enabled.
            var strength = GetPasswordStrength(_textNewCloudPassword.Text);
            switch (strength)
            {
                case PasswordStrength.VeryWeak:
                    _labelNewPasswordStrength.ForeColor = System.Drawing.Color.Red;
                    _labelNewPasswordStrength.Text = "ZEER ZWAK";
                    break;
                case PasswordStrength.Weak:
                    _labelNewPasswordStrength.ForeColor = System.Drawing.Color.Red;
                    _labelNewPasswordStrength.Text = "ZWAK";
                    break;
                case PasswordStrength.Medium:
                    _labelNewPasswordStrength.ForeColor = System.Drawing.Color.Orange;
                    _labelNewPasswordStrength.Text = "NEUTRAAL";
                    break;
                case PasswordStrength.Strong:
                    _labelNewPasswordStrength.ForeColor = System.Drawing.Color.Green;
                    _labelNewPasswordStrength.Text = "STERK";
                    break;
                case PasswordStrength.VeryStrong:
                    _labelNewPasswordStrength.ForeColor = System.Drawing.Color.Green;
                    _labelNewPasswordStrength.Text = "ZEER STERK";
                    break;
                // Reached only for Blank; the text is cleared and the colour is left as it was.
                default:
                    _labelNewPasswordStrength.Text = "";
                    break;
            }

            // The button is enabled only for Strong or VeryStrong with the confirmation equal to
            // the new password and a current password that is not blank or whitespace. Every other
            // combination disables it, and the remaining checks happen on click.
            if (strength == PasswordStrength.Strong || strength == PasswordStrength.VeryStrong)
            {
                if (_textNewCloudPassword.Text == _textNewCloudPasswordConfirm.Text
                  && !string.IsNullOrWhiteSpace((_textCurrentCloudPassword.Text)))
                {
                    _buttonChangeCloudPassword.Enabled = true;
                    return;
                }
            }

            _buttonChangeCloudPassword.Enabled = false;
        }

        private bool ContainsInvalidCharacters(string password)
        {
            // True if any character lies outside _supportedCharacters, so spaces and letters
            // beyond a–z/A–Z count as invalid; an empty string yields false.
            return password.Any(c => !_supportedCharacters.Contains(c));
        }

        /// <summary>
        /// Scores the password by length and by character classes. For example, "Abcdefgh1!" (10
        /// characters) scores length≥8, digit, mixed case and special, which is 4 and gives Strong.
        /// </summary>
        private PasswordStrength GetPasswordStrength(string password)
        {
            int score = 0;

            // Empty gives Blank, and lengths 1 to 3 give VeryWeak whatever the content.
            if (password.Length < 1)
            {
                return PasswordStrength.Blank;
            }

            if (password.Length < 4)
            {
                return PasswordStrength.VeryWeak;
            }

            // Each rule below adds one point: length ≥ 8, length ≥ 12, any digit, both a lower-
            // and an upper-case letter, and any special character. The maximum is 5, which is
            // VeryStrong.
            if (password.Length >= 8)
            {
                score++;
            }

            if (password.Length >= 12)
            {
                score++;
            }

            if (password.Any(_digits.Contains))
            {
                score++;
            }

            // Lower case alone earns nothing; the point needs both cases present.
            if (password.Any(_lower.Contains))
            {
                if (password.Any(_capitals.Contains))
                {
                    score++;
                }
            }

            if (password.Any(_special.Contains))
            {
                score++;
            }

            // A score of zero maps to VeryWeak rather than Blank. For example, "abcdefg" (7
            // lower-case letters) matches no rule.
            if (score == 0)
            {
                return PasswordStrength.VeryWeak;
            }

            // Scores 1 to 5 cast directly. For example, "abcdefgh" scores only the length≥8 point,
            // which is 1 and gives VeryWeak.
            return (PasswordStrength)score;
        }

        private Panel CreatePanelMySql()
        {
            // Follows the same pattern as the MS SQL panel: hidden, full width, and placed at the
            // shared _top.
            _panelMySql = new Panel();
            _panelMySql.Hide();
            _panelMySql.Width = this.ClientSize.Width;
            _panelMySql.Top = _top;

            int nextTop = 0;

            var labelServer = GuiMethods.CreateLabel("MySQL Server", 0, nextTop);
            _textMySqlServer = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _textMySqlServer.Text = "localhost";
            _panelMySql.Controls.Add(labelServer);
            _panelMySql.Controls.Add(_textMySqlServer);
            nextTop += _lineHeight;

            var labelDatabaseName = GuiMethods.CreateLabel("Database", 0, nextTop);
            _textMySqlDatabase = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            // The MySQL database name defaults to the same constant that prefills the MS SQL user
            // name.
            _textMySqlDatabase.Text = ServerSettings.DEFAULT_USER_NAME;
            _panelMySql.Controls.Add(labelDatabaseName);
            _panelMySql.Controls.Add(_textMySqlDatabase);
            nextTop += _lineHeight;

            var labelPort = GuiMethods.CreateLabel("Port", 0, nextTop);
            _textMySqlPort = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            // An integer-typed box. Its IntegerValue is cast to uint for the connection test in
            // Validate and for Save.
            _textMySqlPort.Type = FlatTextBoxType.Integer;
            _textMySqlPort.IntegerValue = 3306;
            _panelMySql.Controls.Add(labelPort);
            _panelMySql.Controls.Add(_textMySqlPort);
            nextTop += _lineHeight;

            var labelUserName = GuiMethods.CreateLabel("Gebruiker", 0, nextTop);
            _textMySqlUserName = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _panelMySql.Controls.Add(labelUserName);
            _panelMySql.Controls.Add(_textMySqlUserName);
            nextTop += _lineHeight;

            var labelPassword = GuiMethods.CreateLabel("Wachtwoord", 0, nextTop);
            _textMySqlPassword = GuiMethods.CreateTextBox(_x130, nextTop, _x200);
            _textMySqlPassword.TextBox.UseSystemPasswordChar = true;
            _panelMySql.Controls.Add(labelPassword);
            _panelMySql.Controls.Add(_textMySqlPassword);
            _checkMySqlShowPassword = GuiMethods.CreateCheckBox("wachtwoord tonen", _textMySqlPassword.Right + _x20, nextTop);
            _checkMySqlShowPassword.CheckedChanged += (s, e) => { _textMySqlPassword.TextBox.UseSystemPasswordChar = !_checkMySqlShowPassword.Checked; };
            _panelMySql.Controls.Add(_checkMySqlShowPassword);
            nextTop += _lineHeight;

            // Unlike the MS SQL version label, this one keeps its single-row height.
            _labelMySqlVersion = GuiMethods.CreateLabel(String.Empty, _x100, nextTop);
            _labelMySqlVersion.Width = 10 * _x200;
            _labelMySqlVersion.AutoSize = false;
            _panelMySql.Controls.Add(_labelMySqlVersion);

            _panelMySql.Height = _labelMySqlVersion.Bottom + _y5;
            return _panelMySql;
        }

        /// <summary>
        /// Shows the SQL user name, password and show-password controls only for SQL
        /// authentication, and the read-only Windows account box only for Windows authentication.
        /// </summary>
        private void OnRadioMsSqlAuthorizationCheckedChanged(object sender, EventArgs e)
        {
            _textMsSqlUserName.Visible = _radioSqlAuthorization.Checked;
            _textMsSqlPassword.Visible = _radioSqlAuthorization.Checked;
            _checkMsSqlShowPassword.Visible = _radioSqlAuthorization.Checked;
            _labelMsSqlPassword.Visible = _radioSqlAuthorization.Checked;
            _textWindowsUserName.Visible = _radioWindowsAuthorization.Checked;
        }

        /// <summary>
        /// Fires both for the radio losing the check and for the one gaining it, so a switch runs
        /// ShowDatabaseSettingsPanel twice with the same end result.
        /// </summary>
        private void OnSelectServerCheckedChanged(object sender, EventArgs e)
        {
            this.ShowDatabaseSettingsPanel();
        }

        /// <summary>
        /// Shows the database settings panel that is currently in use.
        /// </summary>
        private void ShowDatabaseSettingsPanel()
        {
            // Hides all three panels, then shows the selected one; if no radio is checked, none is
            // shown.
            _panelMicrosoftSql.Hide();
            _panelMySql.Hide();
            _panelUriosCloudDatabase.Hide();

            if (_radioMicrosoftSql.Checked)
            {
                _panelMicrosoftSql.Show();
            }
            else if (_radioUriosCloudDatabase.Checked)
            {
                _panelUriosCloudDatabase.Show();
            }
            else if (_radioMySql.Checked)
            {
                _panelMySql.Show();
            }
        }

        /// <summary>
        /// Overwrites the default field values with the configured ones. The MS SQL branch comes
        /// first, and cloud is tested before MySQL because a cloud configuration also reports the
        /// MySQL backend.
        /// </summary>
        private void ReadConfiguration()
        {
            if (DataCommandFactory.Instance.IsMicrosoftSQL)
            {
                _radioMicrosoftSql.Checked = true;
                _textMsSqlServer.Text = LocalConfig.Instance.ServerName;
                _textMsSqlDatabase.Text = LocalConfig.Instance.Database;
                _textMsSqlUserName.Text = LocalConfig.Instance.UserId;
                _textMsSqlPassword.Text = LocalConfig.Instance.Password;
                _radioWindowsAuthorization.Checked = LocalConfig.Instance.IsTrustedConnection;
                // Both radios are set explicitly so the authentication handler shows the matching
                // user box.
                _radioSqlAuthorization.Checked = !LocalConfig.Instance.IsTrustedConnection;
                _labelSqlServerVersion.Visible = ShowServerVersion;
                // Queries the server only when ShowServerVersion is true; otherwise the text stays
                // empty and the label is hidden.
                _labelSqlServerVersion.Text = GetServerVersion();
            }
            else if (LocalConfig.Instance.UseUriosCloudDatabase)
            {
                _radioUriosCloudDatabase.Checked = true;
                _textCloudUserName.Text = LocalConfig.Instance.UserId;
                _textCloudPassword.Text = LocalConfig.Instance.Password;
            }
            else if (DataCommandFactory.Instance.IsMySQL)
            {
                _radioMySql.Checked = true;
                _textMySqlServer.Text = LocalConfig.Instance.ServerName;
                _textMySqlDatabase.Text = LocalConfig.Instance.Database;
                _textMySqlPort.IntegerValue = (int)LocalConfig.Instance.Port;
                _textMySqlUserName.Text = LocalConfig.Instance.UserId;
                _textMySqlPassword.Text = LocalConfig.Instance.Password;
                _labelMySqlVersion.Visible = ShowServerVersion;
                _labelMySqlVersion.Text = GetServerVersion();
            }

            // Called explicitly because CheckedChanged fires only on a change, and the radios
            // usually already hold these values from CreatePanelSelectServer.
            this.ShowDatabaseSettingsPanel();
        }

        /// <summary>
        /// Gets the version of the server that is currently in use.
        /// </summary>
        /// <returns>A string indicating the current version of the MySQL or MS SQL Server.</returns>
        private string GetServerVersion()
        {
            // Skips the query entirely when versions are not shown.
            if (!ShowServerVersion)
            {
                return string.Empty;
            }

            string result = string.Empty;
            // The using block disposes the command. Only the first column of the first row is
            // read, and the result stays empty when no row comes back.
            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // SELECT @@version is accepted by both SQL Server and MySQL.
                string statement = "SELECT @@version";
                command.Execute(statement);
                if (command.Read())
                {
                    result = command.GetString(0);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the selected backend and its connection string to DataCommandFactory and
        /// LocalConfig, then forces a restart when the effective connection string changed.
        /// </summary>
        public void Save()
        {
            if (!_initialized)
            {
                return;
            }

            // Captured before the new settings are applied, so the comparison below can detect a
            // change.
            string oldDatabaseConnectionString = DataCommandFactory.Instance.GetDatabaseConnectionString();

            if (_radioMicrosoftSql.Checked)
            {
                DataCommandFactory.Instance.Backend = DataCommandFactoryBase.DatabaseBackend.SqlServer;
                LocalConfig.Instance.SetConnectionString(_textMsSqlServer.Text, _textMsSqlDatabase.Text, _radioWindowsAuthorization.Checked, _textMsSqlUserName.Text, _textMsSqlPassword.Text);
                DataCommandFactory.Instance.SetMsSqlConnectionString(LocalConfig.Instance.ConnectionString);
            }
            else if (_radioMySql.Checked)
            {
                DataCommandFactory.Instance.Backend = DataCommandFactoryBase.DatabaseBackend.MySQL;
                LocalConfig.Instance.SetMySqlConnectionString(_textMySqlServer.Text, _textMySqlDatabase.Text,
                  (uint)_textMySqlPort.IntegerValue, _textMySqlUserName.Text, _textMySqlPassword.Text);
                DataCommandFactory.Instance.SetMySqlConnectionString(LocalConfig.Instance.ConnectionString);
            }
            else if (_radioUriosCloudDatabase.Checked)
            {
                // The cloud database uses the MySQL backend; LocalConfig builds its connection
                // string from the user name and password alone.
                DataCommandFactory.Instance.Backend = DataCommandFactoryBase.DatabaseBackend.MySQL;
                LocalConfig.Instance.SetUriosCloudDatabaseConnectionString(_textCloudUserName.Text, _textCloudPassword.Text);
                DataCommandFactory.Instance.SetMySqlConnectionString(LocalConfig.Instance.ConnectionString);
            }

            string newDatabaseConnectionString = DataCommandFactory.Instance.GetDatabaseConnectionString();

            // A blank old string does not trigger the restart. Application.Exit returns to this
            // method, so the encryption step below still runs.
            if (!string.IsNullOrWhiteSpace(oldDatabaseConnectionString) && oldDatabaseConnectionString != newDatabaseConnectionString)
            {
                MessageBox.Show("U heeft een andere database gekozen of uw inloggegevens gewijzigd. Het is noodzakelijk dat u Urios nu herstart.",
                  "Waarschuwing", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Application.Exit();
            }

            // Encryption is configured only when Tools.IsDatabaseEmpty reports that the database
            // holds data.
            if (!Tools.IsDatabaseEmpty())
            {
                DatabaseEncryption.Instance.Configure();
            }
        }

        /// <summary>
        /// Adds an Error when no backend is selected, and a Warning with the driver's message when
        /// the selected backend cannot be reached.
        /// </summary>
        public void Validate(DataValidation validation)
        {
            if (!_initialized)
            {
                return;
            }

            // Returns before the progress window and wait cursor are set up, so nothing needs
            // restoring.
            if (!_radioMicrosoftSql.Checked && !_radioMySql.Checked && !_radioUriosCloudDatabase.Checked)
            {
                validation.AddMessage("U heeft geen databasegegevens ingevuld. Selecteer een databasesoort en vul de inloggegevens in."
                  , DataValidationEnumeration.Error);
                return;
            }

            Form form = this.FindForm();
            form.Cursor = Cursors.WaitCursor;
            OnTopProgressMessage msg = new OnTopProgressMessage() { Text = "Bezig verbinding te maken met database . . ." };
            msg.Show();
            // Lets the progress window paint before the blocking connection test starts.
            Application.DoEvents();

            string errorMessage;

            // || short-circuits, and each clause starts with its radio check, so only the selected
            // backend is tested and errorMessage comes from that one test.
            if ((_radioMicrosoftSql.Checked && !DataCommandFactoryBase.TestMsSqlConnectionString(_textMsSqlServer.Text, _textMsSqlDatabase.Text, _radioWindowsAuthorization.Checked, _textMsSqlUserName.Text, _textMsSqlPassword.Text, out errorMessage))
              || (_radioMySql.Checked && !DataCommandFactoryBase.TestMySqlConnectionString(_textMySqlServer.Text, _textMySqlDatabase.Text, (uint)_textMySqlPort.IntegerValue, _textMySqlUserName.Text, _textMySqlPassword.Text, out errorMessage))
              || (_radioUriosCloudDatabase.Checked && !DataCommandFactoryBase.TestUriosCloudDbConnectionString(_textCloudUserName.Text, _textCloudPassword.Text, out errorMessage)))
            {
                // Added as a Warning, not as an Error like the empty-selection case above.
                validation.AddMessage("Kan geen verbinding maken met de database." + Environment.NewLine + errorMessage, DataValidationEnumeration.Warning);
            }

            // Closes and disposes the progress window, then restores the form's cursor.
            msg.Hide();
            msg.Close();
            msg.Dispose();
            form.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Returns the control itself as the panel to display.
        /// </summary>
        public UriosControl Panel
        {
            get { return this; }
        }
    }
}
