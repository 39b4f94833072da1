using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ActivityGui
{
    /// <summary>
    /// How the costs of an activity are shared between the paying parties of its case: one
    /// percentage box per party. The shares are fractions of one (GetCostDistribution, TotalSum);
    /// the boxes show them as percentages.
    /// </summary>
    internal class CostDistributionPanel : UriosControl
    {
        private readonly Dictionary<Guid, FlatTextBox> _boxes = new Dictionary<Guid, FlatTextBox>();

        public int Count => _boxes.Count;

        public decimal TotalSum => GetCostDistribution().Sum(share => share.Value);

        public void Initialize(IList<IObjectClient> relationships)
        {
            Clear();
            int top = 0;
            Controls.Add(new Label { Text = "Kostenverdeling", Font = _boldFont, AutoSize = true, Top = top });
            top += _y25;
            foreach (IObjectClient relationship in relationships)
            {
                if (_boxes.ContainsKey(relationship.ClientId)) continue;
                var client = new Client(relationship.ClientId);
                Controls.Add(new Label { Text = client.ToString(), AutoSize = false, Width = _x200, Left = 0, Top = top + _y2, AutoEllipsis = true });
                var box = new FlatTextBox { Type = FlatTextBoxType.Decimal, Left = _x200 + _x5, Top = top, Width = _x50, Height = _y20 };
                box.DecimalValue = relationship.Percentage * 100M;
                Controls.Add(box);
                Controls.Add(new Label { Text = "%", AutoSize = true, Left = box.Right + _x5, Top = top + _y2 });
                _boxes.Add(relationship.ClientId, box);
                top += _y25;
            }
        }

        /// <summary>The share of each party (client id, fraction of one).</summary>
        public IEnumerable<KeyValuePair<Guid, decimal>> GetCostDistribution()
        {
            return _boxes.Select(pair => new KeyValuePair<Guid, decimal>(pair.Key, pair.Value.DecimalValue / 100M)).ToList();
        }

        public void Clear()
        {
            foreach (Control control in Controls.Cast<Control>().ToList())
                control.Dispose();
            Controls.Clear();
            _boxes.Clear();
        }
    }
}
