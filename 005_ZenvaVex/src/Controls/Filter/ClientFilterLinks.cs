/*
 * Filter links for the relation lists: one chosen relation, its role in a case, its kind of
 * organisation, its category and its billing method. Each link holds its value in FilterValue,
 * offers choices, and turns the value into a saved state string and back. The relation link lists
 * only the chosen relation and gets new choices through a search dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using ZenvaVex.Forms.ClientGui;

namespace ZenvaVex.Controls.Filter
{
    /// <summary>One relation, picked through a search ("kies relatie..."); all relations by default.</summary>
    internal class ClientFilterLink : GuidFilterLink
    {
        public ClientFilterLink() : base("Relatie") { }

        public Guid ClientId
        {
            get => FilterValue;
            set
            {
                // ForgetRecords is called before the value changes, as in FromState and the menu
                // choice, so records read for an earlier relation are not kept.
                ForgetRecords();
                FilterValue = value;
            }
        }

        /// <summary>A restored state naming a relation that no longer exists gives "all".</summary>
        public bool CheckFilterState { get; set; }

        /// <summary>Only the chosen relation is listed; others are found through the search.</summary>
        protected override Dictionary<Guid, string> ReadRecords()
        {
            var records = new Dictionary<Guid, string>();
            // With no relation chosen the dictionary is empty.
            if (FilterValue != Guid.Empty)
            {
                var client = new Client(FilterValue);
                records[client.Id] = client.CompanyOrPersonFullName;
            }
            return records;
        }

        protected override Guid FromState(string state)
        {
            Guid id = base.FromState(state);
            // When CheckFilterState is set, the saved id is looked up with a filter on that id
            // alone; no match turns the filter back to Guid.Empty, which means every relation.
            if (id != Guid.Empty && CheckFilterState)
            {
                var clients = new ClientList();
                clients.ReadList(new UriosCommon.DatabaseLayer.DataFilters.ClientFilter { ClientIds = new List<Guid> { id } });
                if (clients.Count == 0) return Guid.Empty;
            }
            ForgetRecords();
            return id;
        }

        protected override void AddMenuItems(ContextMenu menu)
        {
            // The dialog is modal and disposed afterwards; only OK with a relation found in the
            // search changes the filter.
            menu.MenuItems.Add(new MenuItem("kies relatie...", (sender, e) =>
            {
                using (var form = new Form { Text = "Relatie kiezen", Width = DpiAwareX(480), Height = DpiAwareY(200), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog })
                {
                    var search = new SearchClientPanel { Dock = DockStyle.Fill };
                    var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                    // The search panel is added before the button so that the button is laid out
                    // at the bottom first and the panel fills the space that is left.
                    form.Controls.Add(search);
                    form.Controls.Add(ok);
                    form.AcceptButton = ok;
                    if (form.ShowDialog(FindForm()) == DialogResult.OK && search.ClientId != Guid.Empty)
                    {
                        ForgetRecords();
                        Choose(search.ClientId);
                    }
                }
            }));
        }

        /// <summary>
        /// These go through GuiMethods, the scaling the rest of the GUI uses.
        /// </summary>
        private static int DpiAwareX(int x) => Forms.GuiMethods.DpiAwareX(x);
        private static int DpiAwareY(int y) => Forms.GuiMethods.DpiAwareY(y);
    }

    /// <summary>The role a relation has in a case; -1 is every role.</summary>
    internal class RoleFilterLink : FilterLink<int>
    {
        public RoleFilterLink() : base("Rol", -1) { }

        public int RoleNumber
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override IEnumerable<KeyValuePair<int, string>> GetChoices()
        {
            var roles = new RoleList();
            roles.ReadAll();
            // "All" (-1) comes first, then the roles in order of their number.
            return new[] { new KeyValuePair<int, string>(-1, All) }
                .Concat(roles.OrderBy(role => role.Number).Select(role => new KeyValuePair<int, string>(role.Number, role.Name)));
        }

        protected override string ToState(int value) => value.ToString();

        /// <summary>
        /// A state that is not a number gives -1, which means every role.
        /// </summary>
        protected override int FromState(string state) => int.TryParse(state, out int number) ? number : -1;
    }

    /// <summary>Person, company with one contact person, or organisation with several.</summary>
    internal class TypeOfOrganizationFilterLink : EnumFilterLink<ClientType>
    {
        public TypeOfOrganizationFilterLink() : base("Soort", ClientType.Default) { }

        public ClientType TypeOrganization
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override ClientType DefaultValue => ClientType.Default;

        /// <summary>
        /// ClientType.Default is both the default value and the "All" choice.
        /// </summary>
        protected override IEnumerable<KeyValuePair<ClientType, string>> GetChoices() => new Dictionary<ClientType, string>
        {
            { ClientType.Default, All },
            { ClientType.PrivatePerson, "natuurlijk persoon" },
            { ClientType.OneContactPerson, "eenmanszaak of rechtspersoon" },
            { ClientType.ManyContactPersons, "rechtspersoon met contactpersonen" }
        };
    }

    /// <summary>
    /// Filters on one relation category, with the choices read from all categories.
    /// </summary>
    internal class ClientCategoryFilterLink : GuidFilterLink
    {
        public ClientCategoryFilterLink() : base("Categorie") { }

        public Guid CategoryId
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override Dictionary<Guid, string> ReadRecords()
        {
            var categories = new ClientCategoryList();
            categories.ReadAll();
            return Records(categories);
        }
    }

    /// <summary>How a relation receives its invoices; null is every way.</summary>
    internal class BillingMethodFilter : FilterLink<BillingMethod>
    {
        /// <summary>
        /// The saved state is the position in this array, so reordering it or inserting into it
        /// changes the meaning of states that were already saved.
        /// </summary>
        private static readonly BillingMethod[] _methods = { BillingMethod.Post, BillingMethod.Email, BillingMethod.Econnect };

        public BillingMethodFilter() : base("Facturatie", null) { }

        public BillingMethod BillingMethod
        {
            get => FilterValue;
            set => FilterValue = value;
        }

        protected override IEnumerable<KeyValuePair<BillingMethod, string>> GetChoices() =>
            new[] { new KeyValuePair<BillingMethod, string>(null, All) }.Concat(_methods.Select(method => new KeyValuePair<BillingMethod, string>(method, method.Name)));

        /// <summary>
        /// Null is saved as "-1" and any other method by its index; for example Email gives "1".
        /// </summary>
        protected override string ToState(BillingMethod value) => value == null ? "-1" : Array.IndexOf(_methods, value).ToString();

        /// <summary>
        /// "1" gives Email back; "-1", an index of 3 or more, or text that is not a number gives
        /// null, which means every way.
        /// </summary>
        protected override BillingMethod FromState(string state) =>
            int.TryParse(state, out int index) && index >= 0 && index < _methods.Length ? _methods[index] : null;
    }
}
