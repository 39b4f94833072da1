/*
 * Shows a case's claims on the case screen. `ReadProperties` stores the case id and requeries the
 * grid with a filter on that case. The link opens claim entry for the stored id. `WriteProperties`
 * is empty, so this panel writes nothing back to the case.
 */
using System;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using ZenvaVex.Commands;
using ZenvaVex.Forms.CaseGui;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.IncassoClaimGui
{
    /// <summary>The claims of a debt collection case on its screen: the list (double-click changes one) and a link to enter new ones.</summary>
    internal class IncassoClaimsCasePanel : CaseWizardPanel
    {
        private readonly IncassoClaimsGrid _grid = new IncassoClaimsGrid("IncassoClaimsGrid");
        /// <summary>
        /// Stays `Guid.Empty` until `ReadProperties` runs, so clicking the link before then passes
        /// an empty case.
        /// </summary>
        private Guid _caseId;

        public IncassoClaimsCasePanel()
        {
            var linkNew = new LinkLabel { Text = "Nieuwe vordering", AutoSize = true, Top = 0 };
            linkNew.Click += (sender, e) => IncassoClaimCommands.EnterIncassoClaims(_caseId);
            Controls.Add(linkNew);
            // The grid fills the area below the link, and its anchors let it follow the panel's
            // size.
            _grid.SetBounds(0, _y25, ClientSize.Width, ClientSize.Height - _y25);
            _grid.Anchor = AllAnchorStyles();
            Controls.Add(_grid);
        }

        public IncassoClaimsGrid Grid => _grid;

        public override void ReadProperties(Case c)
        {
            _caseId = c.Id;
            // Each call replaces the rows with the claims of this case only.
            _grid.Requery(new IncassoClaimFilter { CaseId = c.Id });
        }

        public override void WriteProperties(Case c)
        {
        }
    }
}
