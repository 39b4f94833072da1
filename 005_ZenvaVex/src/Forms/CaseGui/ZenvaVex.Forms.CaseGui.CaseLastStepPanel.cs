/*
 * Builds a list of the case's clients, each with a percentage box, so the user can set how
 * invoicing is split between them, then warns when the shares don't add up to 100%.
 * SecondStepPanels must be assigned before the panel paints. Each show, hide or new assignment
 * clears the initialized flag, so the next OnPaint rebuilds the rows. The percentage text boxes
 * are created once and stored on each AddClientToCasePanel, so entered values survive a rebuild.
 * The two link handlers and ValidateUserInput all read those same boxes. Their values are
 * fractions, where 1 means 100%.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.GUI;
using System.Windows.Forms;
namespace ZenvaVex.Forms.CaseGui
{
    /// <summary>
    /// Laatste stap in het invoerproces van verschillende kostendragers: in een lijstje alle relaties met hun percentage
    /// Hier kan gecontroleerd worden of de ingegeven percentages optellen tot 100%, en zo niet, kan deze stap nog slechts als niet voltooid worden gezien
    /// </summary>
    internal class CaseLastStepPanel : CaseWizardPanel
    {
        public CaseLastStepPanel()
        {
           
        }

        #region Public members


        public AddClientToCasePanel[] SecondStepPanels
        {
            set
            {
                // Forces the next OnPaint to rebuild the rows for the new array.
                _initialized = false;
                _caseSecondStepPanels = value;
            }
        }

        #endregion

        #region Protected methods

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The count stays 0 until the next paint rebuilds the rows, so validation skips the
            // sum check while the list isn't drawn.
            _panelsAmount = 0;
            _initialized = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Paint fires on every repaint, and this guard keeps the rows from being recreated
            // each time.
            if (_initialized)
                return;

            #region Intialize on first paint

            // Drops the old labels and links along with their Click handlers; the text boxes are
            // added back below.
            Controls.Clear();
            _panelsAmount = 0;

            var lblMsg = GuiMethods.CreateLabel("U heeft meerdere relaties/debiteuren ingevoerd.Hieronder kunt u aangeven in welke verhouding" + Environment.NewLine +
                                                "deze relaties worden gefactureerd.", 0, 0);
            Controls.Add(lblMsg);

            int curTop = lblMsg.Bottom + _y25;
            int linkLeftPosition = 0;

            // Null entries are skipped here and in every other loop, so _panelsAmount counts only
            // non-null panels.
            foreach (var caseSecondStepPanel in _caseSecondStepPanels)
                if (caseSecondStepPanel != null)
                {
                    var lblClientName = GuiMethods.CreateLabel(caseSecondStepPanel.ClientName, 0, curTop);
                    // The box is made once per client panel and kept there; a later rebuild only
                    // moves it to its new row.
                    if (caseSecondStepPanel.TextClientRatio == null)
                    {
                        caseSecondStepPanel.TextClientRatio = GuiMethods.CreateTextBox(_x300, curTop, _x50);
                        caseSecondStepPanel.TextClientRatio.Type = FlatTextBoxType.Percentage;
                    }
                    else
                        caseSecondStepPanel.TextClientRatio.Top = curTop;
                        

                    var lblPercentage = GuiMethods.CreateLabel("%", caseSecondStepPanel.TextClientRatio.Right + _x5, curTop);
                    var link100Percent = new LinkLabel();
                    link100Percent.Text = "100%";
                    link100Percent.Left = caseSecondStepPanel.TextClientRatio.Right + _x50;
                    link100Percent.Top = curTop;
                    // The link carries its row's text box, so one shared click handler knows which
                    // box to set.
                    link100Percent.Tag = caseSecondStepPanel.TextClientRatio;
                    link100Percent.Click += OnLink100PercentClick;

                    // linkLeftPosition gelijk zetten aan de positie van de laatste link
                    linkLeftPosition = link100Percent.Left;

                    curTop += _y25;

                    Controls.Add(lblClientName);
                    Controls.Add(caseSecondStepPanel.TextClientRatio);
                    Controls.Add(lblPercentage);
                    Controls.Add(link100Percent);

                    _panelsAmount++;
                }

            // Stays 0 when no non-null panel exists, so the "verdeel" link is then left out.
            if (linkLeftPosition > 0)
            {
                var linkSetPercentage = new LinkLabel();
                linkSetPercentage.Text = "verdeel";
                linkSetPercentage.Left = linkLeftPosition;
                linkSetPercentage.Top = curTop;
                linkSetPercentage.Width = DpiAwareX(60);
                linkSetPercentage.Click += OnLinkSetPercentageClick;
                Controls.Add(linkSetPercentage);
            }

            _initialized = true;

            #endregion
        }

        #endregion

        #region Public methods

        public override void WriteProperties(UriosCommon.BusinessLayer.Entities.Case c)
        {
        }

        public override void ReadProperties(UriosCommon.BusinessLayer.Entities.Case c)
        {
        }

        public override DataValidation ValidateUserInput()
        {
            DataValidation dataValidation = new DataValidation();

            // With no rows drawn, an empty validation result is returned.
            if (_panelsAmount > 0)
            {
                decimal totalPercentage = 0;
                foreach (var caseSecondStepPanel in _caseSecondStepPanels)
                    if (caseSecondStepPanel != null)
                        totalPercentage += caseSecondStepPanel.TextClientRatio.DecimalValue;

                // A tolerance of 0.001 lets rounded shares pass: 0.3333 three times sums to
                // 0.9999. A sum of 0.9 gives a warning that shows 90%.
                if (totalPercentage < 0.999m || totalPercentage > 1.001m)
                    dataValidation.AddMessage("De kostenverdeling telt niet op tot 100%. De som is " + totalPercentage * 100 + "%.", DataValidationEnumeration.Warning );
            }
            return dataValidation;
        }

        #endregion

        #region Private methods

        private void OnLink100PercentClick(object sender, EventArgs e)
        {
            // Example with three clients: clicking the second row's link gives 0, 1, 0.
            FlatTextBox textbox = (sender as LinkLabel).Tag as FlatTextBox;
            textbox.DecimalValue = 1;
            // Marks the clicked box, so the loop below zeroes every other box and only clears this
            // marker instead of zeroing it.
            textbox.Tag = true; // share! deze textbox bevat het ingegeven percentage

            foreach (var caseSecondStepPanel in _caseSecondStepPanels)
                if (caseSecondStepPanel != null)
                    if (caseSecondStepPanel.TextClientRatio.Tag == null)
                        caseSecondStepPanel.TextClientRatio.DecimalValue = 0;
                    else
                        caseSecondStepPanel.TextClientRatio.Tag = null;
        }

        private void OnLinkSetPercentageClick(object sender, EventArgs e)
        {
            foreach (var caseSecondStepPanel in _caseSecondStepPanels)
                if (caseSecondStepPanel != null)
                    caseSecondStepPanel.TextClientRatio.DecimalValue = 1 / (decimal)_panelsAmount;
        }

        #endregion

        #region Members

        private AddClientToCasePanel[] _caseSecondStepPanels;
        private int _panelsAmount;

        #endregion
    }
}
