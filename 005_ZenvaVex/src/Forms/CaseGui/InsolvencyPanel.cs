/*
 * Builds a case-wizard page of labelled input fields for a case's insolvency details and moves
 * them to and from a Case object. The constructor lays the fields out as rows. ReadProperties
 * fills them from a Case, and WriteProperties copies them back. The Boedelfactor comes from one of
 * two places, chosen by which of two radio buttons is checked: either RecofaTools.Boedelfactor
 * computes it from the realised BoedelActief with a fixed 1 January 2018 date, or it is taken as
 * typed in the free text box.
 */
using System;
using System.Windows.Forms;

using Norlania.GUI;

using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

using ZenvaVex.Forms.CaseGui;

namespace ZenvaVex.Forms.CaseGui {
    class InsolvencyPanel : CaseWizardPanel {

        private FlatTextBox _textFaillissementsnummer;
        private FlatTextBox _textDatumUitspraak;
        private FlatTextBox _textRechterCommissaris;
        private ChoiceTextBox _textRechtbank;
        private FlatTextBox _textBoedelfactor;
        private FlatTextBox _textGerealiseerdBoedelactief;
        private FlatTextBox _textBeschikbaarBoedelactief;
        private RadioButton _radioAutomaticBoedelfactor;
        private RadioButton _radioOtherBoedelfactor;

        /// <summary>
        /// Unscaled x position of every input column. The constructor replaces it with its
        /// DPI-scaled value, which a readonly field allows only inside a constructor.
        /// </summary>
        private readonly int _leftMargin = 230;

        public InsolvencyPanel() {
            // Each row is placed at y, and y then grows by _lineHeight. The first row therefore
            // sits one line below the top, and rows stack in the order they are created.
            var y = _lineHeight;

            _leftMargin = DpiAwareX(_leftMargin);

            // Fields are added to this list in the same top-to-bottom order as they appear on
            // screen. Neither radio button is added.
            _enterKeyList = new EnterControlList();

            Label l = GuiMethods.CreateLabel("Nummer faillissement", 0, y);
            _textFaillissementsnummer = GuiMethods.CreateTextBox(_leftMargin , y, _x200);
            this.Controls.Add(l);
            this.Controls.Add(_textFaillissementsnummer);
            _enterKeyList.Add(_textFaillissementsnummer);
            y += _lineHeight;

            l = GuiMethods.CreateLabel("Datum uitspraak", 0, y);
            _textDatumUitspraak = GuiMethods.CreateTextBox(_leftMargin , y, _x200);
            _textDatumUitspraak.Type = FlatTextBoxType.Date;
            this.Controls.Add(l);
            this.Controls.Add(_textDatumUitspraak);
            _enterKeyList.Add(_textDatumUitspraak);
            y += _lineHeight;

            l = GuiMethods.CreateLabel("Rechter-commissaris", 0, y);
            _textRechterCommissaris = GuiMethods.CreateTextBox(_leftMargin , y, _x200);
            // The field starts with the prefix "mr. ". ReadProperties overwrites it with the
            // stored value.
            _textRechterCommissaris.Text = "mr. ";
            this.Controls.Add(l);
            this.Controls.Add(_textRechterCommissaris);
            _enterKeyList.Add(_textRechterCommissaris);
            y += _lineHeight;

            l = GuiMethods.CreateLabel("Rechtbank", 0, y);
            _textRechtbank = GuiMethods.CreateChoiceBox(_leftMargin , y, _x200);
            // The choices come from GlobalConstants.Courts. The initial text is the "OfficeCourt"
            // configuration setting, which ReadProperties later replaces with the case's own
            // Court.
            foreach (Court court in GlobalConstants.Courts) {
                _textRechtbank.AddChoice(court.Name);
            }
            _textRechtbank.Text = Configuration.Instance.GetSettingAsString("OfficeCourt");
            this.Controls.Add(l);
            this.Controls.Add(_textRechtbank);
            _enterKeyList.Add(_textRechtbank);
            y += _lineHeight;

            l = GuiMethods.CreateLabel("Beschikbaar boedelactief (banksaldo)", 0, y);
            _textBeschikbaarBoedelactief = GuiMethods.CreateTextBox(_leftMargin , y, _x100);
            _textBeschikbaarBoedelactief.Type = FlatTextBoxType.Decimal;
            this.Controls.Add(l);
            this.Controls.Add(_textBeschikbaarBoedelactief);
            _enterKeyList.Add(_textBeschikbaarBoedelactief);
            y += _lineHeight;

            l = GuiMethods.CreateLabel("Gerealiseerd actief (tbv boedelfactor)", 0, y);
            _textGerealiseerdBoedelactief = GuiMethods.CreateTextBox(_leftMargin , y, _x100);
            _textGerealiseerdBoedelactief.Type = FlatTextBoxType.Decimal;
            this.Controls.Add(l);
            this.Controls.Add(_textGerealiseerdBoedelactief);
            _enterKeyList.Add(_textGerealiseerdBoedelactief);
            y += _lineHeight;

            l = GuiMethods.CreateLabel("Boedelfactor (t/m 2018)", 0, y);
            // Both radio buttons are children of this panel, so WinForms keeps only one checked at
            // a time. The automatic option is checked by default.
            _radioAutomaticBoedelfactor = GuiMethods.CreateRadioButton("automatisch", _leftMargin , y);
            _radioAutomaticBoedelfactor.Checked = true;

            this.Controls.Add(l);
            this.Controls.Add(_radioAutomaticBoedelfactor);
            y += _lineHeight;

            _radioOtherBoedelfactor = GuiMethods.CreateRadioButton("anders", _leftMargin , y, DpiAwareX(60));
            // The text box sits directly to the right of the "anders" radio button, whose width is
            // fixed at a DPI-scaled 60.
            _textBoedelfactor = GuiMethods.CreateTextBox(_radioOtherBoedelfactor.Right, y, _x50);
            _textBoedelfactor.Type = FlatTextBoxType.Decimal;
            // Holds 1 until ReadProperties loads the stored factor.
            _textBoedelfactor.DecimalValue = 1M;

            this.Controls.Add(_radioOtherBoedelfactor);
            this.Controls.Add(_textBoedelfactor);
            _enterKeyList.Add(_textBoedelfactor);
        }

        public override void ReadProperties(Case c) {
            _textFaillissementsnummer.Text = c.InsolvencyNumber;
            _textRechtbank.Text = c.Court;
            _textBoedelfactor.DecimalValue = c.BoedelFactor;
            _textRechterCommissaris.Text = c.RechterCommissaris;
            _textDatumUitspraak.DateValue = c.DateOfVerdict;
            _textGerealiseerdBoedelactief.DecimalValue = c.BoedelActief;
            _textBeschikbaarBoedelactief.DecimalValue = c.BeschikbaarBoedelactief;

            // The text box always shows the stored factor. The automatic option is selected only
            // when that factor equals what the formula gives for the stored BoedelActief. A saved
            // manual value that differs from the computed one selects the other option.
            if (c.BoedelFactor == RecofaTools.Boedelfactor(new DateTime(2018, 1, 1), c.BoedelActief)) {
                _radioAutomaticBoedelfactor.Checked = true;
            } else {
                _radioOtherBoedelfactor.Checked = true;
            }
        }

        public override void WriteProperties(Case c) {
            c.InsolvencyNumber = _textFaillissementsnummer.Text;
            c.Court = _textRechtbank.Text;
            c.RechterCommissaris = _textRechterCommissaris.Text;
            c.DateOfVerdict = _textDatumUitspraak.DateValue;
            // BoedelActief is written before the factor because the automatic branch below
            // computes from c.BoedelActief. It therefore uses the value just entered, not the
            // previous one.
            c.BoedelActief = _textGerealiseerdBoedelactief.DecimalValue;
            c.BeschikbaarBoedelactief = _textBeschikbaarBoedelactief.DecimalValue;

            if (_radioAutomaticBoedelfactor.Checked) {
                c.BoedelFactor = RecofaTools.Boedelfactor(new DateTime(2018, 1, 1), c.BoedelActief);
            } else {
                // With the manual option, the text box value is stored as is. In the automatic
                // branch, the text box content is ignored.
                c.BoedelFactor = _textBoedelfactor.DecimalValue;
            }
        }

    }
}
