/*
 * Panels for the invoicing, memo and extra-field parts of a relation. The billing panel builds a
 * column of labelled rows from a running y, copies the relation's fields into its controls in
 * ReadProperties and back in WriteProperties, and checks the e-mail boxes in ValidateUserInput.
 * The invoice language is stored as a Language but shown as a combo index, and the two are linked
 * only by position in _languages. The relation kept in _sessionClient comes from SetSessionClient
 * or ReadProperties and is used only as the e-mail fallback during validation.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.ClientGui
{
    /// <summary>VAT and invoicing of a relation: VAT number, VAT exemption, language, and how invoices are sent.</summary>
    internal class BillingOptionsPanel : ClientWizardPanel
    {
        private readonly FlatTextBox _textVatNumber, _textEmail, _textEmailCC, _textEmailBCC;
        private readonly CheckBox _checkNoVat, _checkOutsideEU, _checkSendPdf, _checkEconnect, _checkLedes;
        private readonly ComboBox _choiceLanguage;
        /// <summary>
        /// May be null when validation runs before either setter, which is why the check below uses
        /// the null-conditional call.
        /// </summary>
        private Client _sessionClient;

        public BillingOptionsPanel()
        {
            // The list must exist before AddText and AddCheck run, because each helper appends its
            // control to it; the Enter-key order is the top-to-bottom order of the rows.
            _enterKeyList = new EnterControlList();
            // y is the top of the next row; each helper moves it down one _lineHeight through its
            // ref parameter. Labels sit at x 0 and inputs at left.
            int left = _x150, y = 0;
            _textVatNumber = AddText("Btw-nummer", left, ref y);
            _checkNoVat = AddCheck("Geen btw in rekening brengen", left, ref y);
            _checkOutsideEU = AddCheck("Relatie is gevestigd buiten de EU", left, ref y);
            Controls.Add(GuiMethods.CreateLabel("Taal facturen", 0, y));
            _choiceLanguage = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat, Left = left, Top = y, Width = _x200 };
            // The item order must match _languages: index 0 is DutchNetherlands, 1
            // EnglishUnitedKingdom, 2 GermanGermany, 3 FrenchFrance.
            _choiceLanguage.Items.AddRange(new object[] { "Nederlands", "Engels", "Duits", "Frans" });
            _choiceLanguage.SelectedIndex = 0;
            Controls.Add(_choiceLanguage);
            _enterKeyList.Add(_choiceLanguage);
            // Two line heights after the language row leave a blank line before the invoice
            // sending options.
            y += _lineHeight * 2;
            _checkSendPdf = AddCheck("Facturen als pdf per e-mail versturen", left, ref y);
            _textEmail = AddText("E-mailadres facturen", left, ref y);
            _textEmailCC = AddText("CC", left, ref y);
            _textEmailBCC = AddText("BCC", left, ref y);
            _checkEconnect = AddCheck("Facturen via eConnect versturen", left, ref y);
            _checkLedes = AddCheck("Facturen in LEDES-formaat", left, ref y);
        }

        /// <summary>
        /// Parallel to the combo items by position; the read and write methods convert between
        /// Language and SelectedIndex through this array.
        /// </summary>
        private static readonly Language[] _languages = { Language.DutchNetherlands, Language.EnglishUnitedKingdom, Language.GermanGermany, Language.FrenchFrance };

        private FlatTextBox AddText(string caption, int left, ref int y)
        {
            Controls.Add(GuiMethods.CreateLabel(caption, 0, y));
            FlatTextBox text = GuiMethods.CreateTextBox(left, y, _x300);
            Controls.Add(text);
            _enterKeyList.Add(text);
            y += _lineHeight;
            return text;
        }

        private CheckBox AddCheck(string caption, int left, ref int y)
        {
            CheckBox check = GuiMethods.CreateCheckBox(caption, left, y, _x400);
            Controls.Add(check);
            _enterKeyList.Add(check);
            y += _lineHeight;
            return check;
        }

        /// <summary>The relation being entered; its e-mail addresses serve when no invoice address is given.</summary>
        public void SetSessionClient(Client client)
        {
            _sessionClient = client;
        }

        public override void ReadProperties(Client client)
        {
            _sessionClient = client;
            _textVatNumber.Text = client.VatNumber;
            _checkNoVat.Checked = client.NoVat;
            _checkOutsideEU.Checked = client.OutsideEU;
            // A language not in the table gives IndexOf -1, which Math.Max turns into 0, so the
            // combo shows the first item and a later save writes DutchNetherlands.
            _choiceLanguage.SelectedIndex = Math.Max(0, Array.IndexOf(_languages, client.Language));
            _checkSendPdf.Checked = client.SendPdfInvoice;
            _textEmail.Text = client.BillingEmailAddress;
            _textEmailCC.Text = client.BillingCCEmailAddress;
            _textEmailBCC.Text = client.BillingBCCEmailAddress;
            _checkEconnect.Checked = client.UseEconnect;
            _checkLedes.Checked = client.UseLedes;
        }

        public override void WriteProperties(Client client)
        {
            // Text is trimmed on write but not on read, so leading and trailing spaces the user
            // typed are dropped on save.
            client.VatNumber = _textVatNumber.Text.Trim();
            client.NoVat = _checkNoVat.Checked;
            client.OutsideEU = _checkOutsideEU.Checked;
            // SelectedIndex is -1 when nothing is chosen; Max keeps the array index at 0 in that
            // case.
            client.Language = _languages[Math.Max(0, _choiceLanguage.SelectedIndex)];
            client.SendPdfInvoice = _checkSendPdf.Checked;
            client.BillingEmailAddress = _textEmail.Text.Trim();
            client.BillingCCEmailAddress = _textEmailCC.Text.Trim();
            client.BillingBCCEmailAddress = _textEmailBCC.Text.Trim();
            client.UseEconnect = _checkEconnect.Checked;
            client.UseLedes = _checkLedes.Checked;
        }

        public override DataValidation ValidateUserInput()
        {
            var validation = new DataValidation();
            // Each non-empty box is checked on its own, so a bad CC and a bad BCC give two
            // messages; empty boxes pass.
            foreach (FlatTextBox text in new[] { _textEmail, _textEmailCC, _textEmailBCC })
            {
                if (text.Text.Trim().Length > 0 && !MailTools.ValidateEmailAddress(text.Text.Trim()))
                    validation.AddMessage(string.Format("Het e-mailadres {0} is geen geldig e-mailadres.", text.Text.Trim()));
            }
            // PDF sending needs an address: the invoice address box or, failing that, the
            // relation's first e-mail address. With neither, this is only a warning; without a
            // session client the fallback counts as empty.
            if (_checkSendPdf.Checked && _textEmail.Text.Trim().Length == 0 && string.IsNullOrEmpty(_sessionClient?.GetFirstEmailAddress()))
                validation.AddMessage("Voor het versturen van facturen per e-mail is een e-mailadres nodig.", DataValidationEnumeration.Warning);
            return validation;
        }
    }

    /// <summary>The memo of a relation.</summary>
    internal class MemoPanel : ClientWizardPanel
    {
        private readonly FlatTextBox _textMemo;

        public MemoPanel()
        {
            _textMemo = GuiMethods.CreateTextBox(0, 0, _x400);
            _textMemo.MultiLine = true;
            // Docking with Fill makes the memo take the whole panel, overriding the position and
            // width given at creation.
            _textMemo.Dock = DockStyle.Fill;
            Controls.Add(_textMemo);
        }

        public override void ReadProperties(Client client) => _textMemo.Text = client.Memo;

        /// <summary>
        /// Unlike the billing fields, the memo is written back untrimmed.
        /// </summary>
        public override void WriteProperties(Client client) => client.Memo = _textMemo.Text;
    }

    /// <summary>The extra fields (those of the relation's category) and labels of a relation.</summary>
    internal class ClientExtraFieldsAndLabels : ExtraFieldsAndLabels
    {
        public ClientExtraFieldsAndLabels(Client client)
            : base(ClientLogic.ExtraFields, TagList.GetAvailableTagsForObject("Client"))
        {
            // The extra fields shown are chosen from the category of the client passed in here.
            ShowExtraFieldsBasedOnCategory(client);
        }
    }
}
