/*
 * Shows every company as a grid row with code, name, VAT number and two bank accounts, and keeps a
 * lookup from short code to company. The constructor builds the columns, subscribes to
 * company-change notifications, then loads and sorts the rows. Each notification reruns Requery,
 * which clears the rows and the lookup and rebuilds both from a fresh read of all companies.
 * GetCompanyObject answers from that lookup, so it reflects the last Requery.
 */
using System.Collections.Generic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.BusinessLogic;

namespace ZenvaVex.GridControls
{
    class CompanyGrid : UriosGrid
    {
        // column reference, keep that in sync
        private readonly int _columnCode;
        private readonly int _columnName;
        private readonly int _columnVatNumber;
        private readonly int _columnBankAccount1;
        private readonly int _columnBankAccount2;

        /// <summary>
        /// Keyed by ShortName and created by the first Requery, which the constructor runs.
        /// </summary>
        private Dictionary<string, Company> _dictionary;

        public CompanyGrid() 
        {
            Name = "CompanyGrid";
            HeaderBackColor = Global.NeutralColor;

            _columnCode = AddColumn("Afk.", _x50);
            _columns[_columnCode].WidthType = NorlaniaGridColumn.ColumnWidthType.AsHeader;

            _columnName = AddColumn("Naam", _x150);
            _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.AsBody;

            _columnVatNumber = AddColumn("Btw-nummer", DpiAwareX(120));
            _columnBankAccount1 = AddColumn("Bank 1", _x100);
            _columnBankAccount2 = AddColumn("Bank 2", _x100);

            // Subscribes to a singleton until this grid is disposed; every company change reloads
            // all rows.
            DataChangedEventListener.Instance.CompanyChanged += OnCompanyChanged;
            // Unsubscribing on Disposed stops the singleton from holding and calling a grid that
            // is already disposed.
            Disposed += (sender, args) => DataChangedEventListener.Instance.CompanyChanged -= OnCompanyChanged;
            
            Requery();
            // Column 0 is the code column, since it was added first.
            Sort(0, true);
        }

        private void OnCompanyChanged(object sender, DataChangedEventArgs args)
        {
            Requery();
        }
        
        public void Requery()
        {
            MainForm.Instance.SetHourglass();
            try
            {
                // Clearing first makes each Requery replace the rows rather than append to them.
                Clear();

                var list = new CompanyList();
                list.ReadAll();

                if (_dictionary == null)
                    _dictionary = new Dictionary<string, Company>(list.Count);
                _dictionary.Clear();

                foreach (var instance in list)
                {
                    AddRow(CreateRow(instance));

                    // Companies with a null or empty code still get a row but no lookup entry. If
                    // two share the code "ABC", both rows show, but the lookup keeps the one read
                    // first.
                    if (instance.ShortName != null && instance.ShortName.Length > 0 &&
                        !_dictionary.ContainsKey(instance.ShortName))
                        _dictionary.Add(instance.ShortName, instance);
                }
            }
            finally
            {
                // Runs even if ReadAll throws, so the hourglass is always released.
                MainForm.Instance.ReleaseHourglass();
            }
        }

        private NorlaniaGridRow CreateRow(Company company)
        {
            // fill in a single record
            var row = NewRow();
            // Carries the company Id, which links the row back to its record.
            row.Id = company.Id;

            row.SetValue(_columnCode, company.ShortName);
            row.SetValue(_columnName, company.FullName);
            row.SetValue(_columnVatNumber, company.VatNumber);
            row.SetValue(_columnBankAccount1, company.BankAccount1);
            row.SetValue(_columnBankAccount2, company.BankAccount2);

            return row;
        }

        public Company GetCompanyObject(string code)
        {
            if (_dictionary == null)
                return null;

            // The match is exact and case-sensitive, because the dictionary uses the default
            // string comparer.
            if (_dictionary.TryGetValue(code, out var company))
                return company;

            return null;
        }

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            // This grid supplies no headline for exports.
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            // Likewise, this grid supplies no total row.
            return null;
        }
    }
}
