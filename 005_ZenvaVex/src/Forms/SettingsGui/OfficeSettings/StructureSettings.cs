/*
 * Shows the office company structure as three radio buttons, with a companies group containing a
 * grid and add, edit, delete and link-data buttons. OnCreateControl builds the controls and
 * subscribes to CompanyChanged, which refreshes the grid. It then calls Init, which checks the
 * radio button matching the stored OfficeStructure byte; that fires the handler that shows the
 * companies group only for the company-list structure. Validate and Save do nothing until
 * _initialized is set at the end of OnCreateControl. Save writes the chosen structure and then
 * always calls UpdateVatCodes.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Configuration = UriosCommon.BusinessLayer.Configuration;
using ZenvaVex.Forms;
using ZenvaVex.Forms.CompanyGui;
using ZenvaVex.GridControls;
using ZenvaVex.Properties;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings
{
	/// <summary>
	/// A settings panel. The host reaches it through ISettingPanel.
	/// </summary>
	class StructureSettings : UriosControl, ISettingPanel
	{
		#region Members

		private CompanyGrid _gridCompanies;
		private RadioButton _radioOneCompany;
		private RadioButton _radioCompanyPerLawyer;
		private RadioButton _radioOtherCompanyStructure;
		/// <summary>
		/// Shown only while the company-list radio button is checked.
		/// </summary>
		private NorlaniaGroupBox _groupCompanies;

		#endregion

		#region Constructor

		public StructureSettings()
		{
            // The fixed height set here is the ClientSize that OnCreateControl later uses to size
            // the companies group.
            this.Height = DpiAwareY(300);
		}

		#endregion

	    #region Overriden Methods

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			var groupStructure = new NorlaniaGroupBox("Bedrijfsstructuur");
		    groupStructure.Width = DpiAwareX(530);

            int left = DpiAwareX(15);
            // The three options are stacked one row height apart inside the structure group.
            _radioOneCompany = GuiMethods.CreateRadioButton("één onderneming", left, _y25);
            _radioCompanyPerLawyer = GuiMethods.CreateRadioButton("zelfstandige advocaten / onderneming per advocaat", left, _y25 * 2);
            _radioOtherCompanyStructure = GuiMethods.CreateRadioButton("anders, definieer een lijst van ondernemingen", left, _y25 * 3);

            // Subscribed before Init runs, so the checking done in Init immediately sets the
            // companies group visibility. The handler touches _groupCompanies, which is why Init
            // is called only after that group exists.
            _radioOneCompany.CheckedChanged += OnCompanyStructureChanged;
            _radioCompanyPerLawyer.CheckedChanged += OnCompanyStructureChanged;
            _radioOtherCompanyStructure.CheckedChanged += OnCompanyStructureChanged;

		    groupStructure.Controls.Add(_radioOneCompany);
		    groupStructure.Controls.Add(_radioCompanyPerLawyer);
		    groupStructure.Controls.Add(_radioOtherCompanyStructure);

		    groupStructure.Height = DpiAwareY(100);
		    this.Controls.Add(groupStructure);

            _groupCompanies = new NorlaniaGroupBox("Ondernemingen");
		    _groupCompanies.Top = groupStructure.Bottom + DpiAwareY(15);
            _groupCompanies.Width = ClientSize.Width;
		    // Fills the space left below the structure group, minus a small margin. The anchors
		    // then keep it stretching when the panel is resized.
		    _groupCompanies.Height = ClientSize.Height - _groupCompanies.Top - DpiAwareY(5);
		    _groupCompanies.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

		    var inner = _groupCompanies.InnerTop;

            // Buttons
		    var innerLeft = DpiAwareY(5);
            // The buttons form one row. Each starts at the previous button's Right edge.
            var buttonAdd = GuiMethods.CreateButton("Invoeren", innerLeft, inner, Resources.add);
            buttonAdd.Click += OnEnterCompaniesClick;

		    var buttonEdit = GuiMethods.CreateButton("Bewerken", buttonAdd.Right, inner, Resources.pencil);
            buttonEdit.Click += OnEditCompanyClick;

		    var buttonDelete = GuiMethods.CreateButton("Verwijderen", buttonEdit.Right, inner, Resources.delete);
            buttonDelete.Click += OnDeleteCompanyClick;

            var buttonRelate = GuiMethods.CreateButton("Koppel gegevens", buttonDelete.Right, inner);
            buttonRelate.Width = DpiAwareX(200);
            buttonRelate.Click += OnRelateDataClick;

            _groupCompanies.Controls.Add(buttonAdd);
            _groupCompanies.Controls.Add(buttonEdit);
            _groupCompanies.Controls.Add(buttonDelete);
            _groupCompanies.Controls.Add(buttonRelate);

            // Grid control

		    _gridCompanies = new CompanyGrid();
		    _gridCompanies.Name = "CompanyGrid";
		    // The grid starts directly below the button row and fills the rest of the group.
		    _gridCompanies.Top = buttonDelete.Bottom;
		    _gridCompanies.Left = DpiAwareX(5);
		    _gridCompanies.Width = _groupCompanies.ClientSize.Width - DpiAwareX(10);
		    _gridCompanies.Height = _groupCompanies.ClientSize.Height - _gridCompanies.Top - DpiAwareY(5);
		    _gridCompanies.RowDoubleClicked += CompaniesRowDoubleClicked;
		    _gridCompanies.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Fills the grid once when it is first built. After that, CompanyChanged events keep
            // it up to date.
            RefreshCompanyList();

            // When a company is changed, refresh the list here.

            DataChangedEventListener.Instance.CompanyChanged += OnCompanyChanged;
            // Removes the handler when the panel is disposed, so the shared listener does not keep
            // calling into a disposed grid.
            Disposed += (s, a) => DataChangedEventListener.Instance.CompanyChanged -= OnCompanyChanged;

            _groupCompanies.Controls.Add(_gridCompanies);
		    this.Controls.Add(_groupCompanies);

		    Init();

		    // Set last, so Validate and Save ignore a panel whose controls were never built.
		    _initialized = true;

		}

		#endregion

	    private void Init()
	    {
	        // Byte 0 is used as the default when the setting is absent. If the stored value
	        // matches none of the three cases, no radio button is checked, and the companies group
	        // keeps its default visible state.
	        var structure = (Configuration.CompanyStructure) Configuration.Instance.GetSettingAsByte("OfficeStructure", (byte)0);
            switch (structure)
            {
                case Configuration.CompanyStructure.OneCompany:
                    _radioOneCompany.Checked = true;
                    break;
                case Configuration.CompanyStructure.OfficePerLawyer:
                    _radioCompanyPerLawyer.Checked = true;
                    break;
                case Configuration.CompanyStructure.Companies:
                    _radioOtherCompanyStructure.Checked = true;
                    break;
            }

	    }

        #region ISettingPanel members

        /// <summary>
        /// Checks company short names only when the company-list structure is chosen. If any short
        /// name differs in length from the first one, a single message is added and the check
        /// stops. For example, lengths 3, 3, 2 give one message, at the third company. An empty
        /// list or a single company passes.
        /// </summary>
        public void Validate(DataValidation validation)
        {
            if (!_initialized)
            {
                return;
            }

            if (_radioOtherCompanyStructure.Checked)
	        {
                var list = new CompanyList();
                list.ReadAll();
                // The enumerator is used by hand so that the first company's length can become the
                // reference before the loop compares the rest.
                var en = list.GetEnumerator();
                if (en.MoveNext())
                {
                    var length = en.Current.ShortName.Length;
                    while (en.MoveNext())
                    {
                        if (length != en.Current.ShortName.Length)
                        {
                            validation.AddMessage("Niet alle afkortingen van de ondernemingen hebben dezelfde lengte. Dit is noodzakelijk voor het gebruik in de nummering.", Norlania.BusinessLogic.DataValidationEnumeration.UnhandledException);
                            return;
                        }
                    }
                }
	        }
	    }

        /// <summary>
        /// Stores the checked option as its enum value cast to a byte, under the same key that Init
        /// reads. If no radio button is checked, nothing is written.
        /// </summary>
        public void Save()
        {
            if (!_initialized)
            {
                return;
            }

            if (_radioOneCompany.Checked)
            {
                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.OneCompany);
            }
            else if (_radioCompanyPerLawyer.Checked)
            {
                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.OfficePerLawyer);
            }
            else if (_radioOtherCompanyStructure.Checked)
            {
                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.Companies);
            }

            // Called after the structure write, whichever branch ran, including when nothing was
            // written.
            UriosCommon.DatabaseLayer.SchemaUpdater.DatabaseUpdater.UpdateVatCodes(); 
        }

        public UriosControl Panel
	    {
	        get { return this; }
	    }

	    #endregion

        #region Events

        private void OnEnterCompaniesClick(object sender, EventArgs e)
		{
			var form = new EnterCompanies();
			form.Show();
		}

		private void OnEditCompanyClick(object sender, EventArgs e)
		{
			// Guid.Empty from the grid means no row is selected. A message is shown and no form
			// opens.
			var id = _gridCompanies.GetSelectedRowId();

			if (id == Guid.Empty)
			{
				MessageBox.Show("U heeft geen onderneming geselecteerd.");
				return;
			}

			var form = new EditCompany(id);
			form.Show();
		}
		private void OnDeleteCompanyClick(object sender, EventArgs e)
		{
			var id = _gridCompanies.GetSelectedRowId();

			if (id == Guid.Empty)
			{
				MessageBox.Show("U heeft geen onderneming geselecteerd.");
				return;
			}

			// The company is loaded first only to show its full name in the confirmation. Delete
			// runs only when the user answers Yes.
			var company = new Company(id);

			if (MessageBox.Show("Weet u heel zeker dat u de onderneming '" + company.FullName + "' wilt verwijderen?", "Onderneming verwijderen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
			{
				return;
			}

			company.Delete();
		}

        private void OnRelateDataClick(object sender, EventArgs e)
        {
            var relateForm = new CompanyUnrelatedDataForm();
            relateForm.Show();
        }

        /// <summary>
        /// Updates the companies group visibility on every toggle; the structure setting itself is
        /// written only on Save.
        /// </summary>
        private void OnCompanyStructureChanged(object sender, EventArgs e)
        {
            if (_radioOtherCompanyStructure.Checked)
            {
                _groupCompanies.Visible = true;
            }
            else
            {
                _groupCompanies.Visible = false;
            }
        }

        private void CompaniesRowDoubleClicked(object sender, GridClickedEventArgs e)
        {
            // A double-click goes through the edit button's handler, so it gets the same
            // no-selection check.
            OnEditCompanyClick(sender, e);
        }

        private void OnCompanyChanged(object sender, EventArgs e)
        {
            RefreshCompanyList();
        }

        private void RefreshCompanyList()
	    {
	        // If this is called from a thread other than the grid's, the refresh is queued onto
	        // the grid's thread with BeginInvoke. That queued call then takes the Requery branch.
	        if (_gridCompanies.InvokeRequired)
	        {
	            _gridCompanies.BeginInvoke((MethodInvoker) RefreshCompanyList);
	        }
	        else
	        {
	            _gridCompanies.Requery();
	        }
	    }

	    #endregion
    }
}
