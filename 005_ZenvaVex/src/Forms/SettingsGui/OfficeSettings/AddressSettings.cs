/*
 * Builds the office address settings page and moves its values between the input controls and the
 * office settings held by Configuration.Instance. The company structure is read once, in the
 * constructor. That one value decides whether the VAT, bank, BIC, IBAN and trade register fields
 * are created or an explanatory label is shown instead. The same value later decides which of
 * those fields ReadConfiguration, Validate and Save touch. OnCreateControl has to run before
 * Validate or Save do anything: both return early while the name box is still null. Save writes
 * every field inside one data transaction and clears the Office cache only after a successful
 * commit.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.BusinessLogic;
using UriosCommon;
using UriosCommon.BusinessLayer;
using Configuration = UriosCommon.BusinessLayer.Configuration;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings
{
	/// <summary>
	/// A scrollable settings panel. The settings host reaches it through ISettingPanel, whose Panel
	/// property returns the panel itself.
	/// </summary>
	class AddressSettings : NorlaniaScrollablePanel, ISettingPanel
	{
		#region Members

	    /// <summary>
	    /// Collects the text boxes in the order AddInputLine creates them. The court combo box is
	    /// never added to it.
	    /// </summary>
	    private EnterControlList _enterList;
	    private FlatTextBox _textOfficeName;
	    private FlatTextBox _textOfficeAddress;
	    private FlatTextBox _textOfficePostcode;
	    private FlatTextBox _textOfficeTown;
	    /// <summary>
	    /// Filled with an empty entry followed by one entry for each court in
	    /// GlobalConstants.Courts.
	    /// </summary>
	    private ComboBox _comboOfficeCourt;
	    private FlatTextBox _textOfficePhone;
	    private FlatTextBox _textOfficeFax;
	    private FlatTextBox _textOfficeEmail;
        private FlatTextBox _textOfficeWebsite;
	    private FlatTextBox _textOfficeVat;
	    private FlatTextBox _textOfficeBank1;
	    private FlatTextBox _textOfficeBic1;
	    private FlatTextBox _textOfficeIban1;
	    private FlatTextBox _textOfficeBank2;
	    private FlatTextBox _textOfficeBic2;
	    private FlatTextBox _textOfficeIban2;
	    private FlatTextBox _textOfficeTradeRegisterNumber;
        /// <summary>
        /// A snapshot taken at construction. If the structure is changed elsewhere afterwards, this
        /// panel keeps the layout and field set of the old value until it is created again.
        /// </summary>
        private Configuration.CompanyStructure _companyStructure;

	    #endregion

		#region Constructor

		public AddressSettings()
		{
		    // Read here rather than in OnCreateControl. That way every later method branches on
		    // the same value that decided which controls exist.
		    _companyStructure = Configuration.Instance.GetCompanyStructure();
		}

		#endregion

	    #region Overriden Methods

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
            // Every input row moves the layout cursor down by this fixed amount, so rows never
            // overlap.
            var itemHeight = _y25;
            var top = 0;

            // Info label
            var label = new System.Windows.Forms.Label();
            label.Width = ClientSize.Width;
            label.Height = DpiAwareY(60);
		    label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		    label.Text = "In dit scherm kunt u uw kantoorgegevens invullen. Deze gegevens worden gebruikt op de declaraties en/of herinneringen en kunnen in de standaard inleidende en afsluitende zinnen op de declaraties en/of herinneringen worden aangehaald middels codes.";
		    this.AddControl(label);

            // The first input row starts just below the explanatory label, whose height is
            // DpiAwareY(60), with a small gap.
            top = label.Bottom + _y5;

			// Must exist before the first AddInputLine call, because that method appends each new
			// text box to this list.
			_enterList = new EnterControlList();

            _textOfficeName = AddInputLine(top, "Kantoornaam");
            top += itemHeight;

            _textOfficeAddress = AddInputLine(top, "Straat+huisnr");
            top += itemHeight;

            _textOfficePostcode = AddInputLine(top, "Postcode");
            top += itemHeight;

            _textOfficeTown = AddInputLine(top, "Plaats");
            top += itemHeight;

            this.AddControl(GuiMethods.CreateLabel("Rechtbank", 0, top));
            _comboOfficeCourt = new System.Windows.Forms.ComboBox();
            // The combo box is placed by hand because AddInputLine only makes text boxes. It still
            // uses the same left offset and width so it lines up with them.
            _comboOfficeCourt.Top = top;
            _comboOfficeCourt.Left = _x100;
            _comboOfficeCourt.Width = _x200;
            // The empty first entry lets a blank court be selected and saved as an empty setting.
            _comboOfficeCourt.Items.Add(string.Empty);
            foreach (var court in GlobalConstants.Courts)
            {
                _comboOfficeCourt.Items.Add(court.Name);
            }

            this.AddControl(_comboOfficeCourt);
            top += itemHeight;

            _textOfficePhone = AddInputLine(top, "Telefoon");
            top += itemHeight;

            _textOfficeFax = AddInputLine(top, "Fax");
            top += itemHeight;

            _textOfficeEmail = AddInputLine(top, "E-mail");
            top += itemHeight;

            _textOfficeWebsite = AddInputLine(top, "Website");
            top += itemHeight;

            // For OneCompany, the VAT, bank and trade register fields are created here. For the
            // other two structures, those field variables stay null. The later methods are safe
            // only because they use the same check before touching these fields. For any other
            // structure value, neither the fields nor an info label appear.
            if (_companyStructure == Configuration.CompanyStructure.OneCompany)
            {
                _textOfficeVat = AddInputLine(top, "Btw-nr");
                top += itemHeight;

                _textOfficeBank1 = AddInputLine(top, "Bank (1)");
                top += itemHeight;

                _textOfficeBic1 = AddInputLine(top, "BIC/SWIFT (1)");
                top += itemHeight;

                _textOfficeIban1 = AddInputLine(top, "IBAN (1)");
                top += itemHeight;

                _textOfficeBank2 = AddInputLine(top, "Bank (2)");
                top += itemHeight;

                _textOfficeBic2 = AddInputLine(top, "BIC/SWIFT (2)");
                top += itemHeight;

                _textOfficeIban2 = AddInputLine(top, "IBAN (2)");
                top += itemHeight;

                _textOfficeTradeRegisterNumber = AddInputLine(top, "KvK-nummer");
                top += itemHeight;
            }
            else if (_companyStructure == Configuration.CompanyStructure.OfficePerLawyer)
            {
                // AddInfoLine returns the top of the next free row, so the cursor keeps moving
                // correctly even though nothing is added after this label.
                top = AddInfoLine(top, "De rechtsvorm is ingesteld op zelfstandige advocaten. De bankgegevens, btw-nummers en KvK-nummers kunt u invoeren op pagina Kantoor > Medewerkers. Dubbelklik op de medewerker en open het tabje Ondernemer.");
            }
            else if (_companyStructure == Configuration.CompanyStructure.Companies)
            {
                top = AddInfoLine(top, "De rechtsvorm is ingesteld op 'lijst van ondernemingen'. De bankgegevens, btw-nummers en KvK-nummers kunt u invoeren op pagina Kantoor > Rechstvorm. Dubbelklik op de onderneming.");
            }

			// Runs last, after every control this structure needs has been created, because it
			// writes straight into their Text properties.
			ReadConfiguration();
		}

        #endregion
        #region Private Methods

        /// <summary>
        /// Adds a caption at the left edge and a text box at the same top, offset by _x100. It
        /// registers the box with _enterList and returns it so the caller can keep a reference. The
        /// caller is responsible for moving top down.
        /// </summary>
        private FlatTextBox AddInputLine(int top, string caption)
        {
            var textBox = GuiMethods.CreateTextBox(_x100, top, _x200);
            this.AddControl(GuiMethods.CreateLabel(caption, 0, top));
            this.AddControl(textBox);
            _enterList.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// Adds a full-width label that resizes with the panel, then returns its Bottom plus a
        /// small gap as the next free top position.
        /// </summary>
        private int AddInfoLine(int top, string message)
        {
            var label = new System.Windows.Forms.Label();
            label.Top = top;
            label.Width = ClientSize.Width;
            label.Height = DpiAwareY(60);
            label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label.Text = message;
            this.AddControl(label);
            return label.Bottom + _y5;
        }

	    /// <summary>
	    /// Copies each stored office setting into its control, using the same keys that Validate
	    /// and Save use. The company-specific keys are read only for OneCompany, matching the
	    /// fields OnCreateControl created.
	    /// </summary>
	    private void ReadConfiguration()
	    {
            _textOfficeName.Text = Configuration.Instance.GetSettingAsString("OfficeName");
            _textOfficeAddress.Text = Configuration.Instance.GetSettingAsString("OfficeAddress");
            _textOfficePostcode.Text = Configuration.Instance.GetSettingAsString("OfficePostcode");
            _textOfficeTown.Text = Configuration.Instance.GetSettingAsString("OfficeTown");
	        // Setting Text instead of choosing an item means a stored court name that is missing
	        // from the list is still shown, as long as the combo box keeps the default DropDown
	        // style.
	        _comboOfficeCourt.Text = Configuration.Instance.GetSettingAsString("OfficeCourt");
            _textOfficePhone.Text = Configuration.Instance.GetSettingAsString("OfficePhone");
            _textOfficeFax.Text = Configuration.Instance.GetSettingAsString("OfficeFax");
            _textOfficeEmail.Text = Configuration.Instance.GetSettingAsString("OfficeEmail");
            _textOfficeWebsite.Text = Configuration.Instance.GetSettingAsString("OfficeWebsite");

            if (_companyStructure == Configuration.CompanyStructure.OneCompany)
            {
                _textOfficeVat.Text = Configuration.Instance.GetSettingAsString("OfficeVatNumber");
                _textOfficeBank1.Text = Configuration.Instance.GetSettingAsString("OfficeBank1");
                _textOfficeBank2.Text = Configuration.Instance.GetSettingAsString("OfficeBank2");
                _textOfficeBic1.Text = Configuration.Instance.GetSettingAsString("OfficeBic1");
                _textOfficeBic2.Text = Configuration.Instance.GetSettingAsString("OfficeBic2");
                _textOfficeIban1.Text = Configuration.Instance.GetSettingAsString("OfficeIban1");
                _textOfficeIban2.Text = Configuration.Instance.GetSettingAsString("OfficeIban2");
                _textOfficeTradeRegisterNumber.Text = Configuration.Instance.GetSettingAsString("OfficeTradeRegisterNumber");
            }
        }


        #endregion

        #region ISettingPanel members

        /// <summary>
        /// Passes every field through ValidateOfficeSetting with the shared validation object. It
        /// does not stop at the first problem, so all messages for this panel are gathered in one
        /// pass.
        /// </summary>
        public void Validate(DataValidation validation)
        {
            // A null name box means OnCreateControl never ran, so there are no controls to read.
            // Nothing is validated in that case.
            if (_textOfficeName == null)
            {
                return;
            }

            Configuration.Instance.ValidateOfficeSetting("OfficeName", _textOfficeName.Text, validation);
            Configuration.Instance.ValidateOfficeSetting("OfficeAddress", _textOfficeAddress.Text, validation);
            Configuration.Instance.ValidateOfficeSetting("OfficePostcode", _textOfficePostcode.Text, validation);
            Configuration.Instance.ValidateOfficeSetting("OfficeTown", _textOfficeTown.Text, validation);
            Configuration.Instance.ValidateOfficeSetting("OfficeCourt", _comboOfficeCourt.Text, validation);
            Configuration.Instance.ValidateOfficeSetting("OfficePhone", _textOfficePhone.Text, validation);
            Configuration.Instance.ValidateOfficeSetting("OfficeFax", _textOfficeFax.Text, validation);
            Configuration.Instance.ValidateOfficeSetting("OfficeEmail", _textOfficeEmail.Text, validation);
            Configuration.Instance.ValidateOfficeSetting("OfficeWebsite", _textOfficeWebsite.Text, validation);

            // The same structure check as in OnCreateControl, so only the fields that were
            // actually created are read.
            if (_companyStructure == Configuration.CompanyStructure.OneCompany)
            {
                Configuration.Instance.ValidateOfficeSetting("OfficeVatNumber", _textOfficeVat.Text, validation);
                Configuration.Instance.ValidateOfficeSetting("OfficeBank1", _textOfficeBank1.Text, validation);
                Configuration.Instance.ValidateOfficeSetting("OfficeBank2", _textOfficeBank2.Text, validation);
                Configuration.Instance.ValidateOfficeSetting("OfficeBic1", _textOfficeBic1.Text, validation);
                Configuration.Instance.ValidateOfficeSetting("OfficeBic2", _textOfficeBic2.Text, validation);
                Configuration.Instance.ValidateOfficeSetting("OfficeIban1", _textOfficeIban1.Text, validation);
                Configuration.Instance.ValidateOfficeSetting("OfficeIban2", _textOfficeIban2.Text, validation);
                Configuration.Instance.ValidateOfficeSetting("OfficeTradeRegisterNumber", _textOfficeTradeRegisterNumber.Text, validation);
            }
        }

		/// <summary>
		/// Writes every field as an office setting, all in one transaction.
		/// </summary>
		public void Save()
		{
		    // Same guard as in Validate: if the panel was never shown, nothing is saved and no
		    // transaction is opened.
		    if (_textOfficeName == null)
		    {
		        return;
		    }

		    // The transaction is opened before the first write, so a failure part-way through
		    // leaves none of this panel's settings half-written.
		    Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.BeginTransaction();
			try
			{
                Configuration.Instance.SetOfficeSetting("OfficeName", _textOfficeName.Text);
                Configuration.Instance.SetOfficeSetting("OfficeAddress", _textOfficeAddress.Text);
                Configuration.Instance.SetOfficeSetting("OfficePostcode", _textOfficePostcode.Text);
                Configuration.Instance.SetOfficeSetting("OfficeTown", _textOfficeTown.Text);
                Configuration.Instance.SetOfficeSetting("OfficeCourt", _comboOfficeCourt.Text);
                Configuration.Instance.SetOfficeSetting("OfficePhone", _textOfficePhone.Text);
                Configuration.Instance.SetOfficeSetting("OfficeFax", _textOfficeFax.Text);
                Configuration.Instance.SetOfficeSetting("OfficeEmail", _textOfficeEmail.Text);
                Configuration.Instance.SetOfficeSetting("OfficeWebsite", _textOfficeWebsite.Text);

                if (_companyStructure == Configuration.CompanyStructure.OneCompany)
                {
                    Configuration.Instance.SetOfficeSetting("OfficeVatNumber", _textOfficeVat.Text);
                    Configuration.Instance.SetOfficeSetting("OfficeBank1", _textOfficeBank1.Text);
                    Configuration.Instance.SetOfficeSetting("OfficeBank2", _textOfficeBank2.Text);
                    Configuration.Instance.SetOfficeSetting("OfficeBic1", _textOfficeBic1.Text);
                    Configuration.Instance.SetOfficeSetting("OfficeBic2", _textOfficeBic2.Text);
                    Configuration.Instance.SetOfficeSetting("OfficeIban1", _textOfficeIban1.Text);
                    Configuration.Instance.SetOfficeSetting("OfficeIban2", _textOfficeIban2.Text);
                    Configuration.Instance.SetOfficeSetting("OfficeTradeRegisterNumber", _textOfficeTradeRegisterNumber.Text);
                }

                // The commit is reached only after every SetOfficeSetting call has succeeded.
                Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.CommitTransaction();
			}
			catch (Exception)
			{
				// Undoes all writes from this call, then rethrows the exception so the caller
				// still sees the failure. The rethrow also skips the cache clear below.
				Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.RollbackTransaction();
				throw;
			}
		    // Runs only after a commit, so cached Office data is thrown away once the new values
		    // are actually stored.
		    Office.CleanCache();
		}

	    /// <summary>
	    /// Hands the settings host this same instance as the control to show.
	    /// </summary>
	    public UriosControl Panel
	    {
	        get { return this; }
	    }

        #endregion
	}
}
