/*
 * Runs the two-page first-start dialog that FirstStartWizard shows with ShowDialog: database
 * connection first, then the licence file. Both pages sit at the same bounds and ShowPage switches
 * which one is visible, so OnNextClick decides by visibility which step to perform. "Volgende"
 * creates the database through FirstStartWizard.CreateDatabase and moves on only when that
 * succeeds. "Voltooien" imports the licence, or continues without one after a confirmation, and
 * sets DialogResult to OK, which closes the modal dialog. Going back with "Vorige" only shows the
 * database page again; the database already made stays.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;

namespace ZenvaVex.Forms.FirstStartGui
{
    /// <summary>
    /// The two steps of a first start: the database connection (the database is created on
    /// "Volgende") and the licence file (read on "Voltooien").
    /// </summary>
    internal class FirstStartForm : UriosForm
    {
        private readonly Panel _pageDatabase = new Panel(), _pageLicense = new Panel();
        private readonly Label _labelHead = new Label { AutoSize = true, Font = MetroFonts.Header };
        private readonly Button _buttonPrevious, _buttonNext, _buttonCancel;
        private FlatTextBox _textServer, _textPort, _textDatabase, _textUser, _textPassword, _textLicenseFile;

        public FirstStartForm(FirstStartWizard wizard)
        {
            Text = "Urios voor het eerst starten";
            Icon = Properties.Resources.zenvavex;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            // The height is scaled through DpiAwareY, like the other layout sizes.
            ClientSize = new Size(_x500 + _x50, DpiAwareY(380));

            var head = new Panel { Dock = DockStyle.Top, Height = 2 * _y25, BackColor = Global.NeutralColor };
            _labelHead.Location = new Point(_x10, _y10);
            head.Controls.Add(_labelHead);

            int top = 2 * _y25 + _y10;
            foreach (Panel page in new[] { _pageDatabase, _pageLicense })
            {
                // Each page stops _y50 above the bottom to leave room for the button row.
                page.SetBounds(_x20, top, ClientSize.Width - 2 * _x20, ClientSize.Height - top - _y50);
                Controls.Add(page);
            }

            int y = 0;
            _pageDatabase.Controls.Add(new Label { Text = "Geef de MySQL- of MariaDB-server op waarop Urios zijn gegevens bewaart. " +
                "De database wordt aangemaakt als zij nog niet bestaat.", Left = 0, Top = y, Width = _pageDatabase.Width, Height = _y50 });
            y += _y50;
            // An empty server name in the config falls back to "localhost", an empty database name
            // below to "Urios".
            _textServer = AddField(_pageDatabase, "Server", ref y, LocalConfig.Instance.ServerName == string.Empty ? "localhost" : LocalConfig.Instance.ServerName);
            _textPort = AddField(_pageDatabase, "Poort", ref y, LocalConfig.Instance.Port.ToString());
            _textPort.Type = FlatTextBoxType.Integer;
            _textDatabase = AddField(_pageDatabase, "Database", ref y, LocalConfig.Instance.Database == string.Empty ? "Urios" : LocalConfig.Instance.Database);
            _textUser = AddField(_pageDatabase, "Gebruiker", ref y, LocalConfig.Instance.UserId);
            _textPassword = AddField(_pageDatabase, "Wachtwoord", ref y, LocalConfig.Instance.Password);
            _textPassword.PasswordChar = '*';

            y = 0;
            _pageLicense.Controls.Add(new Label { Text = "Kies het licentiebestand (*.urioslicense) dat u van ons heeft ontvangen. " +
                "Zonder geldig licentiebestand start Urios niet.", Left = 0, Top = y, Width = _pageLicense.Width, Height = _y50 });
            y += _y50;
            _textLicenseFile = AddField(_pageLicense, "Licentiebestand", ref y, wizard.LicenseFileName);
            // The box is shortened by _x100; the browse button starts _x5 to its right and is
            // _x100 - _x5 wide, so the two end where the full-width box would.
            _textLicenseFile.Width -= _x100;
            var buttonBrowse = GuiMethods.CreateButton("Bladeren...", _textLicenseFile.Right + _x5, _textLicenseFile.Top, _x100 - _x5);
            buttonBrowse.Height = _textLicenseFile.Height;
            buttonBrowse.Click += OnBrowseClick;
            _pageLicense.Controls.Add(buttonBrowse);

            // The buttons are right-aligned in slots of _x100 + _x10: Annuleren in the last slot,
            // Volgende before it, Vorige before that.
            _buttonPrevious = GuiMethods.CreateButton("Vorige", ClientSize.Width - 3 * (_x100 + _x10), ClientSize.Height - _y25 - _y10, _x100);
            _buttonNext = GuiMethods.CreateButton("Volgende", ClientSize.Width - 2 * (_x100 + _x10), _buttonPrevious.Top, _x100);
            _buttonCancel = GuiMethods.CreateButton("Annuleren", ClientSize.Width - (_x100 + _x10), _buttonPrevious.Top, _x100);
            _buttonPrevious.Click += (sender, e) => ShowPage(_pageDatabase);
            _buttonNext.Click += OnNextClick;
            _buttonCancel.DialogResult = DialogResult.Cancel;
            CancelButton = _buttonCancel;
            Controls.AddRange(new Control[] { _buttonPrevious, _buttonNext, _buttonCancel, head });

            ShowPage(_pageDatabase);
        }

        private FlatTextBox AddField(Panel page, string caption, ref int y, string value)
        {
            // The label is moved down by _y2 to line up with the text of the box beside it.
            page.Controls.Add(GuiMethods.CreateLabel(caption, 0, y + _y2));
            FlatTextBox textBox = GuiMethods.CreateTextBox(_x130, y, page.Width - _x130);
            textBox.Text = value;
            page.Controls.Add(textBox);
            // Each field takes _y25 + _y5 of height, so the next field starts below it.
            y += _y25 + _y5;
            return textBox;
        }

        private void ShowPage(Panel page)
        {
            _pageDatabase.Visible = page == _pageDatabase;
            _pageLicense.Visible = page == _pageLicense;
            _labelHead.Text = page == _pageDatabase ? "Stap 1 van 2: database" : "Stap 2 van 2: licentie";
            // Vorige is only usable on the licence page, since the database page is the first
            // step.
            _buttonPrevious.Enabled = page == _pageLicense;
            _buttonNext.Text = page == _pageDatabase ? " Volgende" : " Voltooien";
        }

        private void OnBrowseClick(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Urios-licentie (*.urioslicense)|*.urioslicense|Alle bestanden (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _textLicenseFile.Text = dialog.FileName;
            }
        }

        private void OnNextClick(object sender, EventArgs e)
        {
            string message;
            if (_pageDatabase.Visible)
            {
                // The port must parse as an unsigned integer: "3306" passes, while an empty text
                // or "-1" is rejected.
                if (!uint.TryParse(_textPort.Text, out uint port))
                {
                    MessageBox.Show("Geef een geldig poortnummer op.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                Cursor = Cursors.WaitCursor;
                // Server, database and user are trimmed, the password is passed as typed so spaces
                // in it still count.
                bool created = FirstStartWizard.CreateDatabase(_textServer.Text.Trim(), port, _textDatabase.Text.Trim(), _textUser.Text.Trim(), _textPassword.Text, out message);
                Cursor = Cursors.Default;
                if (!created)
                {
                    MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                ShowPage(_pageLicense);
                return;
            }

            // Without a file the user may still finish, and the dialog then closes with OK without
            // a licence.
            if (string.IsNullOrWhiteSpace(_textLicenseFile.Text))
            {
                if (MessageBox.Show("U heeft geen licentiebestand gekozen. Zonder geldig licentiebestand start Urios niet. Toch doorgaan?",
                                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;
            }
            else if (!FirstStartWizard.ImportLicenseFile(_textLicenseFile.Text.Trim(), out message))
            {
                MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Setting DialogResult closes the modal dialog, and FirstStartWizard sets StartUrios
            // from this OK result.
            DialogResult = DialogResult.OK;
        }
    }
}
