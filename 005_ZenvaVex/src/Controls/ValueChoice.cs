using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Controls
{
    /// <summary>A drop-down list of captioned numbers; Value is the number of the chosen item.</summary>
    internal abstract class ValueChoice : ComboBox
    {
        private sealed class Item
        {
            public int Value;
            public string Caption;
            public override string ToString() => Caption;
        }

        protected ValueChoice(IEnumerable<KeyValuePair<int, string>> items)
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            FlatStyle = FlatStyle.Flat;
            foreach (var item in items)
                Items.Add(new Item { Value = item.Key, Caption = item.Value });
            SelectedIndexChanged += (sender, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ValueChanged;

        /// <summary>The chosen number; setting a number that is not listed chooses nothing (-1).</summary>
        public int Value
        {
            get => SelectedItem is Item item ? item.Value : -1;
            set => SelectedItem = Items.Cast<Item>().FirstOrDefault(item => item.Value == value);
        }
    }

    /// <summary>The roles a relation can have in a case, by role number (0 is the client).</summary>
    internal class CaseClientRoleChoice : ValueChoice
    {
        public CaseClientRoleChoice() : base(ReadRoles()) { }

        private static IEnumerable<KeyValuePair<int, string>> ReadRoles()
        {
            var roles = new RoleList();
            roles.ReadAll();
            return roles.OrderBy(role => role.Number).Select(role => new KeyValuePair<int, string>(role.Number, role.Name));
        }
    }

    /// <summary>The phases of a case.</summary>
    internal class CasePhaseChoice : ValueChoice
    {
        public CasePhaseChoice() : base(new Dictionary<int, string>
        {
            { (int)CasePhase.Active, "Actief" },
            { (int)CasePhase.OnHold, "Gesloten" },
            { (int)CasePhase.Archived, "Gearchiveerd" }
        })
        {
        }
    }
}
