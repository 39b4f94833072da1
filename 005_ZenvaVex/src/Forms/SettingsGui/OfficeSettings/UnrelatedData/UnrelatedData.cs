/*
 * An abstract tab lists the rows of one table that belong to no company yet, and links the
 * selected rows to the company chosen below the grid. Each subclass passes its table name and
 * columns; all field names are built from the table name plus a fixed suffix, such as GUID,
 * IsDeleted or CompanyGUID. The constructor builds the grid, combo box and button, loads the
 * companies, and queries. On a click, each selected row gets an update of its company and modified
 * time plus a data-changed event, and the tab then queries again, so linked rows drop out of the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings.UnrelatedData
{
	/// <summary>
	/// A tab of records that belong to no company of the office yet (their CompanyGUID is empty);
	/// the selected ones are linked to the company chosen.
	/// </summary>
	internal abstract class UnrelatedDataTab : TabItem
	{
		private readonly string _table;
		private readonly UnrelatedGrid _grid;
		private readonly ComboBox _comboCompany;

		/// <summary>
		/// Each column is a caption, a field name and a kind: 'd' for a date, 'm' for an amount,
		/// anything else for text.
		/// </summary>
		protected UnrelatedDataTab(string text, string table, params (string Caption, string Field, char Kind)[] columns)
		{
			_table = table;
			var panel = new UriosControl();
			_grid = new UnrelatedGrid(columns) { Name = "Unrelated" + table + "Grid" };
			// DropDownList allows only listed companies, which OnLinkClick relies on through its
			// Company type check.
			_comboCompany = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = panel.DpiAwareX(250) };
			Button buttonLink = GuiMethods.CreateButton("Koppelen aan onderneming", 0, 0, panel.DpiAwareX(200));
			buttonLink.Click += OnLinkClick;
			// Keeps the combo box and button on the bottom line and lets the grid fill the rest,
			// minus a 5-pixel gap.
			panel.Resize += (sender, e) =>
			{
				_comboCompany.SetBounds(0, panel.ClientSize.Height - buttonLink.Height, _comboCompany.Width, _comboCompany.Height);
				buttonLink.Location = new System.Drawing.Point(_comboCompany.Right + panel.DpiAwareX(5), _comboCompany.Top);
				_grid.SetBounds(0, 0, panel.ClientSize.Width, panel.ClientSize.Height - buttonLink.Height - panel.DpiAwareY(5));
			};
			panel.Controls.AddRange(new Control[] { _grid, _comboCompany, buttonLink });
			var companies = new CompanyList();
			companies.ReadAll();
			// The items are Company objects themselves, not names, so SelectedItem can be used as
			// a Company.
			_comboCompany.Items.AddRange(companies.ToArray());
			Text = text;
			Panel = panel;
			// Runs from the base constructor, so an AddConditions override is called before the
			// subclass constructor runs; it must not depend on the subclass's own fields.
			Requery();
		}

		/// <summary>Narrows the select to the records that matter (e.g. final invoices only).</summary>
		protected virtual void AddConditions(IDbSelectCommand cmd) { }

		private void Requery()
		{
			_grid.Clear();
			using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				cmd.TableName = _table;
				// The GUID comes first and gives each grid row its id. The listed fields follow in
				// column order.
				cmd.AddField(_table + "GUID");
				foreach (var column in _grid.Fields) cmd.AddField(column);
				cmd.Where.AddWhere(_table + "IsDeleted", false);
				// A row counts as unlinked when its company is NULL or the empty Guid written as
				// text.
				cmd.Where.AddWhere("(" + _table + "CompanyGUID IS NULL OR " + _table + "CompanyGUID='" + Guid.Empty + "')");
				// Subclass conditions are added after the shared ones, which narrows the result
				// further.
				AddConditions(cmd);
				cmd.Execute();
				while (cmd.Read())
					_grid.AddLine(cmd.GetGuid(_table + "GUID"), _grid.Fields.ConvertAll(field => Show(cmd, field, _grid.Kinds[_grid.Fields.IndexOf(field)])));
			}
		}

		/// <summary>A field as shown: 'd' a date, 'm' an amount, otherwise text.</summary>
		private static string Show(IDbSelectCommand cmd, string field, char kind)
		{
			// A NULL field shows as an empty cell in every kind.
			if (cmd.IsNull(field)) return string.Empty;
			if (kind == 'd') return cmd.GetDateTime(field).DateToString();
			if (kind == 'm') return cmd.GetDecimal(field).MoneyToPrintableString();
			return cmd.GetString(field);
		}

		private void OnLinkClick(object sender, EventArgs e)
		{
			ICollection<Guid> ids = _grid.GetSelectedRowIds();
			// The pattern match fails when no company is chosen; then, as with an empty selection,
			// only a message is shown.
			if (!(_comboCompany.SelectedItem is Company company) || ids.Count == 0)
			{
				MessageBox.Show("Selecteer de regels en de onderneming waaraan u ze wilt koppelen.");
				return;
			}
			foreach (Guid id in ids)
			{
				// One update per selected id, each limited to that row's GUID.
				using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
				{
					cmd.TableName = _table;
					cmd.AddValue(_table + "CompanyGUID", company.Id);
					cmd.AddValue(_table + "LastModifiedTime", DateTime.Now);
					cmd.Where.AddWhere(_table + "GUID", id);
					cmd.Execute();
				}
				// Raised after each row, so listeners hear of every linked record separately.
				DataChangedEventListener.Instance.Raise(_table, DataChangedEventArgs.DataAction.Edit, id);
			}
			// Querying again removes the rows just linked, because their CompanyGUID is no longer
			// empty.
			Requery();
		}

		private sealed class UnrelatedGrid : UriosGrid
		{
			/// <summary>
			/// Parallel lists: index i holds the field and kind of grid column i.
			/// </summary>
			public readonly List<string> Fields = new List<string>();
			public readonly List<char> Kinds = new List<char>();

			public UnrelatedGrid((string Caption, string Field, char Kind)[] columns)
			{
				HeaderBackColor = Global.NeutralColor;
				foreach (var column in columns)
				{
					AddColumn(column.Caption, DpiAwareX(150));
					Fields.Add(column.Field);
					Kinds.Add(column.Kind);
				}
				// The last column fills the remaining width. This needs at least one column, or
				// the index is -1.
				_columns[_columns.Count - 1].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
			}

			public void AddLine(Guid id, List<string> values)
			{
				NorlaniaGridRow row = NewRow();
				row.Id = id;
				// Value i goes into column i, so the values must follow the order of Fields.
				for (int i = 0; i < values.Count; i++) row.SetValue(i, values[i]);
				AddRow(row);
			}

			/// <summary>
			/// Exports of this grid return null for the head line and the total row.
			/// </summary>
			protected override string GenerateHeadLine(ExportEventArgs e) => null;

			protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e) => null;
		}
	}

	internal class UnrelatedCases : UnrelatedDataTab
	{
		/// <summary>
		/// Cases show their number and name as text.
		/// </summary>
		public UnrelatedCases() : base("Dossiers", "Cases", ("Nummer", "CasesNumber", 't'), ("Naam", "CasesName", 't')) { }
	}

	internal class UnrelatedRetainers : UnrelatedDataTab
	{
		/// <summary>
		/// Retainers show a date and an amount.
		/// </summary>
		public UnrelatedRetainers() : base("Voorschotten", "Retainers", ("Datum", "RetainersDate", 'd'), ("Bedrag", "RetainersAmount", 'm')) { }
	}

	internal class UnrelatedInvoices : UnrelatedDataTab
	{
		public UnrelatedInvoices() : base("Declaraties", "Invoices", ("Nummer", "InvoicesNumber", 't'), ("Datum", "InvoicesDate", 'd'), ("Totaal", "InvoicesTotal", 'm')) { }

		/// <summary>
		/// Concept invoices are left out, so only final invoices can be linked.
		/// </summary>
		protected override void AddConditions(IDbSelectCommand cmd) => cmd.Where.AddWhere("InvoicesIsConcept", false);
	}
}
