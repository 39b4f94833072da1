/*
 * Shows the invoice's fixed turnover components as rows, each with a description box and an amount
 * box. Init must run after Invoice is set. It reads all fixed turnovers, keeps them in an array
 * that runs parallel to the two text box arrays, and places row i at i times 25 pixels from the
 * top. ButtonCaption, Caption and Panel give the host its texts and control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.InvoiceGui.Edit {
    internal class FixedTurnoversPanel : UriosControl, IEditInvoicePanel {
        private ConceptInvoice _invoice;
        private IPathWizardSession _session;
        private FixedTurnover[] _turnovers;
        private FlatTextBox[] _textDescriptions;
        private FlatTextBox[] _textAmounts;

        public string ButtonCaption {
            get { return "Bedragen"; }
        }

        public string Caption {
            get { return "Vaste omzet componenten"; }
        }

        public UriosControl Panel {
            get { return this; }
        }

        public ConceptInvoice Invoice {
            get { return _invoice; }
            set { _invoice = value; }
        }

        public void Init() {
            ICollection<FixedTurnover> allFixedTurnovers = _invoice.GetAllFixedTurnovers();

            IEnumerator<FixedTurnover> turnoverEnum = allFixedTurnovers.GetEnumerator();

            int index = 0;

            // All three arrays are sized from the same Count, so index i refers to one turnover
            // and its two boxes.
            _turnovers = new FixedTurnover[allFixedTurnovers.Count];

            _textDescriptions = new FlatTextBox[allFixedTurnovers.Count];
            _textAmounts = new FlatTextBox[allFixedTurnovers.Count];
            
            turnoverEnum.Reset();
            while (turnoverEnum.MoveNext()) {
                _turnovers[index] = turnoverEnum.Current;
                _textDescriptions[index] = new FlatTextBox();
                _textDescriptions[index].Text = turnoverEnum.Current.Description;
                // Rows are 25 pixels apart: the third turnover, index 2, sits at Top 50.
                _textDescriptions[index].Top = index * 25;
                Controls.Add(_textDescriptions[index]);

                _textAmounts[index] = new FlatTextBox();
                // The Amount type makes the box hold a decimal, which is filled through
                // DecimalValue rather than Text.
                _textAmounts[index].Type = FlatTextBoxType.Amount;
                _textAmounts[index].DecimalValue = turnoverEnum.Current.Amount;
                _textAmounts[index].Top = index * 25;
                // The amount box starts 10 pixels to the right of its row's description box.
                _textAmounts[index].Left = _textDescriptions[index].Right + 10;
                _textAmounts[index].Width = DpiAwareX(75);
                Controls.Add(_textAmounts[index]);
                index++;
            }
        }

        public void Save() {
        }

        public IPathWizardSession Session {
            get { return _session; }
            set { _session = value; }
        }
    }
}
