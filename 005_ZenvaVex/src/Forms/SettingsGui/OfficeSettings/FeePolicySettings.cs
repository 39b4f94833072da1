/*
 * Builds the office settings panel for fee policies, office cost percentages and the per-kilometre
 * travel allowance. The controls are created on the first paint, and the panel splits its client
 * area into three stacked boxes: fee policies at the top, office costs and travel costs at fixed
 * heights along the bottom. Buttons and double-clicks open separate forms or a wizard, or delete
 * the selected rows. Grids and configuration are refreshed when the shared
 * DataChangedEventListener raises change events. Save writes the chosen default fee policy and the
 * travel cost to the office settings, but only once the controls exist.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using ZenvaVex.Forms.FeePolicyGui;
using ZenvaVex.Forms.OfficeCostsGui;
using ZenvaVex.GridControls;
using ZenvaVex.Properties;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings {
	/// <summary>
	/// Implements ISettingPanel: the host reaches the panel through Panel and calls Save and
	/// Validate on it.
	/// </summary>
	internal class FeePolicySettings : Norlania.GUI.UriosControl, ISettingPanel {
		private ZenvaVex.GridControls.FeePolicyGrid _gridFeePolicy;
		private ZenvaVex.GridControls.OfficeCostsGrid _gridOfficeCosts;
		private ComboBox _comboDefaultFeePolicy;
		private Norlania.GUI.FlatTextBox _textTravelingCost;
		/// <summary>
		/// Scaled pixel heights set in InitializeControls; all three Create methods use them to
		/// divide ClientSize, so they must be set before those methods run.
		/// </summary>
		private int _groupHeightOfficeExpenses;
		private int _groupHeightTravelExpenses;

		public FeePolicySettings() {
		}

		/// <summary>
		/// Removes the three subscriptions made while the boxes were built, including
		/// OnFeePolicyDataChanged on OfficeCostsChanged.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				DataChangedEventListener.Instance.FeePolicyChanged -= OnFeePolicyDataChanged;
				DataChangedEventListener.Instance.OfficeCostsChanged -= OnFeePolicyDataChanged;
				DataChangedEventListener.Instance.OfficeCostsChanged -= OnOfficeCostsDataChanged;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Rereads the configuration so the combo list shows added, renamed or removed policies and
		/// the stored default is applied again; this also reloads the travel cost box from
		/// configuration, replacing any unsaved value typed there.
		/// </summary>
		private void OnFeePolicyDataChanged(object sender, DataChangedEventArgs e) {
			_gridFeePolicy.Requery();
			ReadConfiguration();
		}

		private void OnOfficeCostsDataChanged(object sender, DataChangedEventArgs e) {
			_gridFeePolicy.Requery();
			_gridOfficeCosts.Requery();
		}

		/// <summary>
		/// Building on the first paint instead of in the constructor means ClientSize already has
		/// the size the host gave the panel; later paints return at the _initialized guard.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			InitializeControls();
		}

		/// <summary>
		/// ReadConfiguration must come after the Create calls because it fills
		/// _comboDefaultFeePolicy and _textTravelingCost. If an exception escapes, _initialized
		/// stays false and the hourglass is still released, so the next paint runs this again.
		/// </summary>
		private void InitializeControls() {
			if (_initialized)
				return;

			MainForm.Instance.SetHourglass();
			try {
				SuspendLayout();

				// Worked example: with a ClientSize height of 600 and scaled heights of 150 and
				// 45, the fee policy box gets height 405, the office costs box starts at 405 and
				// the travel box starts at 555.
				_groupHeightOfficeExpenses = DpiAwareY(150);
				_groupHeightTravelExpenses = DpiAwareY(45);

				CreateFeePolicyBox();
				CreateOfficeCostsBox();
				CreateTravelingCostsBox();

				ReadConfiguration();

				ResumeLayout();
				_initialized = true;
			}
			finally {
				MainForm.Instance.ReleaseHourglass();
			}
		}

		private void CreateFeePolicyBox() {
			//****************//
			// Control box    //
			//****************//
			Norlania.GUI.NorlaniaControlBox ctl = new Norlania.GUI.NorlaniaControlBox();
			ctl.Caption = "Tariefgroepen";
			ctl.Left = _x5;
			// Leaves a margin of _x5 on both sides.
			ctl.Width = ClientSize.Width - (2 * ctl.Left);
			// Top keeps its default of 0, so this box runs from the top down to where the office
			// costs box starts, and its bottom anchor lets it absorb any resize.
			ctl.Height = ClientSize.Height - _groupHeightOfficeExpenses - _groupHeightTravelExpenses;
			ctl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			//***************************//
			// Buttons for fee policy    //
			//***************************//
			Button btnAdd = GuiMethods.CreateButton("Invoeren", ctl.Width - DpiAwareX(125), _y20, DpiAwareX(120), Resources.add);
			btnAdd.Click += new EventHandler(OnAddFeePolicyClick);
			btnAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			Button btnEdit = GuiMethods.CreateButton("Bewerken", ctl.Width - DpiAwareX(125), btnAdd.Bottom, DpiAwareX(120), Resources.pencil);
			btnEdit.Click += new EventHandler(OnEditFeePolicyClick);
			btnEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			Button btnDelete = GuiMethods.CreateButton("Verwijderen", ctl.Width - DpiAwareX(125), btnEdit.Bottom, DpiAwareX(120), Resources.delete);
			btnDelete.Click += new EventHandler(OnDeleteFeePolicyClick);
			btnDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			ctl.Controls.Add(btnAdd);
			ctl.Controls.Add(btnEdit);
			ctl.Controls.Add(btnDelete);

			//*********************//
			// Default fee policy  //
			//*********************//
			Label lblDefaultFeePolicy = GuiMethods.CreateLabel("Standaard tariefbeleid", 3, ctl.ClientSize.Height - DpiAwareY(25));
			lblDefaultFeePolicy.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			ctl.Controls.Add(lblDefaultFeePolicy);

			//*******************************//
			// Combo for default fee policy  //
			//*******************************//
			_comboDefaultFeePolicy = new ComboBox();
			_comboDefaultFeePolicy.Left = lblDefaultFeePolicy.Right + _x5;
			_comboDefaultFeePolicy.Top = lblDefaultFeePolicy.Top - _y2;
			// Spans from the label to the button column, so the combo lines up with the grid's
			// right edge.
			_comboDefaultFeePolicy.Width = btnAdd.Left - lblDefaultFeePolicy.Right - _x5;
			_comboDefaultFeePolicy.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			ctl.Controls.Add(_comboDefaultFeePolicy);

			//*************************//
			// Grid for fee policies   //
			//*************************//
			_gridFeePolicy = new ZenvaVex.GridControls.FeePolicyGrid();
			_gridFeePolicy.Name = "FeePolicyGrid";
			_gridFeePolicy.Top = btnAdd.Top;
			_gridFeePolicy.Left = _x5;
			_gridFeePolicy.Width = btnAdd.Left - _gridFeePolicy.Left;
			// The grid fills from the first button's top down to just above the default policy
			// row.
			_gridFeePolicy.Height = ctl.ClientSize.Height - _gridFeePolicy.Top - lblDefaultFeePolicy.Height - DpiAwareY(15);
			_gridFeePolicy.RowDoubleClicked += new GridClickedEventHandler(OnFeePolicyRowDoubleClicked);
			_gridFeePolicy.Requery();
			_gridFeePolicy.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			ctl.Controls.Add(_gridFeePolicy);

			// These handlers are attached only once, because of the _initialized guard. The
			// listener keeps a reference to this panel until the panel is disposed.
			DataChangedEventListener.Instance.FeePolicyChanged += OnFeePolicyDataChanged;

			DataChangedEventListener.Instance.OfficeCostsChanged += OnFeePolicyDataChanged;

			Controls.Add(ctl);
		}

		private void CreateOfficeCostsBox() {
			Norlania.GUI.NorlaniaControlBox ctl = new Norlania.GUI.NorlaniaControlBox();
			ctl.Caption = "Kantoorkosten";
			// Places this box directly under the fee policy box, using the same sum that sized
			// that box.
			ctl.Top = ClientSize.Height - _groupHeightOfficeExpenses - _groupHeightTravelExpenses;
			ctl.Left = _x5;
			ctl.Width = ClientSize.Width - _x10;
			ctl.Height = _groupHeightOfficeExpenses;
			ctl.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			//***************************//
			// Buttons for office costs  //
			//***************************//
			Button btnAdd = GuiMethods.CreateButton("Invoeren", ctl.Width - DpiAwareX(125), _y20, DpiAwareX(120), Resources.add);
			btnAdd.Click += new EventHandler(OnAddOfficeCostsPercentageClick);
			btnAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			Button btnEdit = GuiMethods.CreateButton("Bewerken", ctl.Width - DpiAwareX(125), btnAdd.Bottom, DpiAwareX(120), Resources.pencil);
			btnEdit.Click += new EventHandler(OnEditOfficeCostsPercentageClick);
			btnEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			Button btnDelete = GuiMethods.CreateButton("Verwijderen", ctl.Width - DpiAwareX(125), btnEdit.Bottom, DpiAwareX(120), Resources.delete);
			btnDelete.Click += new EventHandler(OnDeleteOfficeCostsPercentageClick);
			btnDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			ctl.Controls.Add(btnAdd);
			ctl.Controls.Add(btnEdit);
			ctl.Controls.Add(btnDelete);

			//*************************//
			// Grid for office costs   //
			//*************************//
			_gridOfficeCosts = new ZenvaVex.GridControls.OfficeCostsGrid();
			_gridOfficeCosts.Name = "OfficeCostsGrid";
			_gridOfficeCosts.Top = btnAdd.Top;
			_gridOfficeCosts.Left = DpiAwareX(5);
			_gridOfficeCosts.Width = btnAdd.Left - _gridOfficeCosts.Left;
			_gridOfficeCosts.Height = ctl.ClientSize.Height - _gridOfficeCosts.Top - 5;
			_gridOfficeCosts.RowDoubleClicked += new GridClickedEventHandler(OnOfficeCostsRowDoubleClicked);
			_gridOfficeCosts.Requery();
			_gridOfficeCosts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			ctl.Controls.Add(_gridOfficeCosts);

			// Office cost changes reach this handler and also OnFeePolicyDataChanged, which
			// CreateFeePolicyBox subscribed to the same event.
			DataChangedEventListener.Instance.OfficeCostsChanged += OnOfficeCostsDataChanged;

			Controls.Add(ctl);
		}

		private void CreateTravelingCostsBox() {
			Norlania.GUI.NorlaniaControlBox box = new Norlania.GUI.NorlaniaControlBox();
			box.Caption = "Reiskosten";
			// Fills the last _groupHeightTravelExpenses pixels at the bottom of the client area.
			box.Top = ClientSize.Height - _groupHeightTravelExpenses;
			box.Left = _x5;
			box.Width = ClientSize.Width - _x10;
			box.Height = _groupHeightTravelExpenses;
			box.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			Label lblCost = GuiMethods.CreateLabel("Kilometervergoeding", _x5, _y20);
			box.Controls.Add(lblCost);

			_textTravelingCost = GuiMethods.CreateTextBox(lblCost.Right + _x5, lblCost.Top, _x100);
			// Save reads this box through DecimalValue, so the DecimalText type is what Save
			// relies on.
			_textTravelingCost.Type = FlatTextBoxType.DecimalText;
			box.Controls.Add(_textTravelingCost);

			Label lblUnits = GuiMethods.CreateLabel("euro per km", _textTravelingCost.Right + _x5, lblCost.Top);
			box.Controls.Add(lblUnits);

			Label lblComment = GuiMethods.CreateLabel("(0 indien geen vergoeding)", lblUnits.Right + _x5, lblCost.Top);
			box.Controls.Add(lblComment);

			this.Controls.Add(box);
		}

		private void OnAddOfficeCostsPercentageClick(object sender, EventArgs e) {
			// The form is opened with Show, so this handler returns at once; no requery is done
			// here.
			AddOfficeCostsPercentages form = new AddOfficeCostsPercentages(null);
			form.Show();
		}

		private void OnEditOfficeCostsPercentageClick(object sender, EventArgs e) {
			Guid id = _gridOfficeCosts.GetSelectedRowId();

			if (id == Guid.Empty) {
				MessageBox.Show("U heeft geen kantoorkostenpercentage geselecteerd.");
				return;
			}

			EditOfficeCostsPercentage form = new EditOfficeCostsPercentage(id);
			form.Show();
		}

		private void OnDeleteOfficeCostsPercentageClick(object sender, EventArgs e) {
			ICollection<Guid> ids = _gridOfficeCosts.GetSelectedRowIds();

			// With an empty selection only a message is shown; the confirmation text changes with
			// the count, for example "de 3 geselecteerde percentages".
			if (ids.Count == 0) {
				MessageBox.Show("U heeft geen kantoorkostenpercentage geselecteerd.");
				return;
			}

			string question;
			if (ids.Count == 1)
				question = "Weet u heel zeker dat u het geselecteerde percentage wilt verwijderen?";
			else
				question = "Weet u heel zeker dat u de " + ids.Count + " geselecteerde percentages wilt verwijderen?";

			if (MessageBox.Show(question, "Kantoorkostenpercentage verwijderen", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
				return;

			// Each selected id is deleted by its own call, and the grid is not requeried here.
			foreach (Guid id in ids)
				OfficeCostsPercentage.Delete(id);
		}

		/// <summary>
		/// Uses the grid's current selection instead of the event arguments, and an empty id is
		/// ignored without a message, unlike the edit button.
		/// </summary>
		private void OnOfficeCostsRowDoubleClicked(object sender, GridClickedEventArgs e) {
			Guid id = _gridOfficeCosts.GetSelectedRowId();

			if (id == Guid.Empty) {
				return;
			}

			EditOfficeCostsPercentage form = new EditOfficeCostsPercentage(id);
			form.Show();
		}

		/// <summary>
		/// Before the first paint the controls are null, so Save returns and leaves the stored
		/// settings unchanged.
		/// </summary>
		public void Save() {
			if (!_initialized)
				return;

			FeePolicy fp = _comboDefaultFeePolicy.SelectedItem as FeePolicy;
			// With no FeePolicy selected, the empty Guid is stored, which ReadConfiguration treats
			// as having no default.
			if (fp != null)
				Configuration.Instance.SetOfficeSetting("OfficeDefaultFeePolicy", fp.Id.ToString());
			else
				Configuration.Instance.SetOfficeSetting("OfficeDefaultFeePolicy", Guid.Empty.ToString());

			Configuration.Instance.SetOfficeSetting("OfficeTravelingCost", _textTravelingCost.DecimalValue);
		}

		public void Validate(DataValidation validation) {
			// Nothing to validate yet
		}

		/// <summary>
		/// Returns the panel itself for the host to place.
		/// </summary>
		public Norlania.GUI.UriosControl Panel {
			get {
				return this;
			}
		}

		#region EventHandlers

		private void OnAddFeePolicyClick(object sender, EventArgs e) {
			new NewFeePolicyWizard().StartWizard();
		}

		private void OnEditFeePolicyClick(object sender, EventArgs e) {
			// GetSelectedRowId returns Guid.Empty when there is nothing to edit, and that is the
			// case that shows the message.
			Guid id = _gridFeePolicy.GetSelectedRowId();

			if (id == Guid.Empty) {
				MessageBox.Show("U heeft geen tariefbeleid geselecteerd.", "Geen selectie");
				return;
			}

			EditFeePolicy form = new EditFeePolicy(id);
			form.Show();
		}

		private void OnDeleteFeePolicyClick(object sender, EventArgs e) {
			ICollection<Guid> ids = _gridFeePolicy.GetSelectedRowIds();

			if (ids.Count == 0) {
				MessageBox.Show("U heeft geen tariefbeleid geselecteerd.");
				return;
			}

			string question;
			if (ids.Count == 1)
				question = "Weet u heel zeker dat u de geselecteerde tariefgroep wilt verwijderen?";
			else
				question = "Weet u heel zeker dat u de " + ids.Count + " geselecteerde tariefgroepen wilt verwijderen?";

			if (MessageBox.Show(question, "Tariefbeleid verwijderen", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
				return;

			// As for office costs, each id is deleted on its own and no requery happens here.
			foreach (Guid id in ids)
				FeePolicy.Delete(id);
		}

		private void OnFeePolicyRowDoubleClicked(object sender, GridClickedEventArgs e) {
			Guid id = _gridFeePolicy.GetSelectedRowId();

			if (id == Guid.Empty) {
				return;
			}

			EditFeePolicy form = new EditFeePolicy(id);
			form.Show();
		}

		#endregion EventHandlers

		#region Private methods

		/// <summary>
		/// The list is copied out so List.Sort can order it with FeePolicy's default comparison.
		/// The combo holds the FeePolicy objects themselves, which lets Save cast SelectedItem
		/// back.
		/// </summary>
		private void LoadDefaultFeePolicyBox() {
			_comboDefaultFeePolicy.Items.Clear();

			List<FeePolicy> feePolicies = new List<FeePolicy>();

			FeePolicyList allFeePolicy = new FeePolicyList();
			allFeePolicy.ReadAll();
			foreach (FeePolicy fp in allFeePolicy) {
				feePolicies.Add(fp);
			}

			feePolicies.Sort();
			_comboDefaultFeePolicy.Items.AddRange(feePolicies.ToArray());
		}

		private void ReadConfiguration() {
			LoadDefaultFeePolicyBox();

			// 0.19 is the fallback passed in when the setting is absent.
			_textTravelingCost.DecimalValue = Configuration.Instance.GetSettingAsDecimal("OfficeTravelingCost", 0.19M);

			Guid id = Configuration.Instance.GetSettingAsGUID("OfficeDefaultFeePolicy", Guid.Empty);

			// The text is cleared first, so a missing, deleted or unreadable policy leaves the
			// combo empty rather than keeping the old text.
			_comboDefaultFeePolicy.Text = string.Empty;
			if (id == Guid.Empty)
				return;

			try {
				// Loads the policy by id to check it still exists and is not flagged Deleted
				// before its name is shown.
				FeePolicy fp = new FeePolicy(id);
				if (!fp.Deleted)
					_comboDefaultFeePolicy.Text = fp.Name;
			}
			catch (DataNotFoundException) {
				_comboDefaultFeePolicy.Text = string.Empty;
			}
		}

		#endregion Private methods
	}
}
