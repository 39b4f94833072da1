/*
 * Lets the user attach one party to a case, either by picking an existing client in a search panel
 * or by entering a new client across tabbed sub-panels. The controls are not built in the
 * constructor but on the first paint, and the two "Partij" radio buttons switch which of the
 * search panel and the new-client tabs is visible. That visibility, read through
 * IsActiveSearchClientPanel and IsActiveNewClientTab, decides how WriteProperties,
 * ValidateUserInput, ClientId, ClientName and BusinessObject behave. WriteProperties adds the
 * party to the case the first time it is called and updates that same relationship on later calls.
 * SaveClient stores a new client separately.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using ZenvaVex.Controls;
using ZenvaVex.Forms.ClientGui;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.CaseGui
{
	internal class AddClientToCasePanel : CaseWizardPanel, IBusinessObjectContainer
	{
		#region Gui Nodes

		private RadioButton _radioNewClient;
		private RadioButton _radioClientExists;
		private RadioButton _radioProDeoGranted;
		private RadioButton _radioProDeoRequested;
		private RadioButton _radioPayingClient;
		private FlatTextBox _textClientRatio;
		private ClientPanel _clientPanel;
		private SearchClientPanel _searchClientPanel;
		private CaseClientRoleChoice _roleChoice;
		private AddressPanel _addressPanel;
		private ContactPanel _contactPanel;
		private BillingOptionsPanel _billingOptionsPanel;
		private MemoPanel _memoPanel;
		private ClientExtraFieldsAndLabels _extraFieldsAndLabelsPanel;
		private Label _labelProDeo;
		private Panel _panelProDeo;
		private Label _labelYourReference;
		private FlatTextBox _textYourReference;
		private Label _labelYourReferenceExplanation;
		private NorlaniaTab _tabEnterNewClient;

		#endregion

		/// <summary>
		/// When true, ShowProDeo keeps the legal-aid controls hidden and ProDeo reports False.
		/// </summary>
		private bool _isInsolventie;
		/// <summary>
		/// Created at most once by InitClient; the tab sub-panels read their initial values from it
		/// and write user input back into it.
		/// </summary>
		private Client _newClient;
		/// <summary>
		/// Empty until the first WriteProperties adds the party; after that, later calls update
		/// this relationship instead of adding another one.
		/// </summary>
		private Guid _relationshipId = Guid.Empty;
		/// <summary>
		/// Holds the id of the new client or of the client picked in the search panel; while it is
		/// Empty, WriteProperties leaves the case untouched.
		/// </summary>
		private Guid _clientId = Guid.Empty;
		private readonly WizardForm _wizardForm;
		/// <summary>
		/// Sibling panels whose non-null entries decide whether Next is enabled; while it is null,
		/// CheckSetPercentageStep does nothing.
		/// </summary>
		private AddClientToCasePanel[] _addClientToCasePanels;
		private readonly int _clientNumber;

		/// <summary>
		/// Only sizes the panel and stores its arguments; the controls are created on the first
		/// OnPaint.
		/// </summary>
		public AddClientToCasePanel( WizardForm wizardForm, int clientNumber ) : base()
		{
			_enterKeyList = new EnterControlList();
			Width = DpiAwareX( 600 );
			_clientNumber = clientNumber;
			_wizardForm = wizardForm;
		}

		/// <summary>
		/// The search panel and the tab control get the same bounds and sit on top of each other,
		/// filling the space from top down to _y5 above the bottom, e.g. 500 - 80 - 5 = 415 high.
		/// The search panel starts hidden, which matches the new-client radio button being checked
		/// by default.
		/// </summary>
		private void InitAndCreateTabs( int top )
		{
			var clientFormHeight = ClientSize.Height - top - _y5;
			var clientFormWidth = ClientSize.Width;

			_searchClientPanel = new SearchClientPanel()
			{
				Height = clientFormHeight,
				Width = clientFormWidth,
				Top = top,
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
				Visible = false
			};
			Controls.Add( _searchClientPanel );

			_tabEnterNewClient = new NorlaniaTab()
			{
				Name = "_tab",
				Height = clientFormHeight,
				Width = clientFormWidth,
				Top = top,
				TabWidth = DpiAwareX( 130 ),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
			};
			_tabEnterNewClient.Clear();

			Controls.Add( _tabEnterNewClient );

			InitTabPanels();
		}

		/// <summary>
		/// The sub-panels are created only while _clientPanel is null, and InitClient runs first so
		/// each panel starts from the same _newClient. The extra-fields tab exists only when extra
		/// fields or tags are configured; otherwise its field stays null, and WriteProperties
		/// checks for that.
		/// </summary>
		private void InitTabPanels()
		{
			if ( _clientPanel == null )
			{
				InitClient();
				_clientPanel = new ClientPanel( null );
				_clientPanel.ReadProperties( _newClient );

				// The contact panel receives the client number minus one, so client number 1 is
				// passed as 0.
				_contactPanel = new ContactPanel( _wizardForm, _clientNumber - 1 );
				
				_memoPanel = new MemoPanel();
				
				_billingOptionsPanel = new BillingOptionsPanel();
				_billingOptionsPanel.ReadProperties( _newClient );
			}

			if ( _addressPanel == null)
			{
				_addressPanel = new AddressPanel(_newClient);
			}

			_tabEnterNewClient.AddTab( new TabItem( "Relatie", _clientPanel ) );
			_tabEnterNewClient.AddTab( new TabItem( "Adres", _addressPanel ) );
			_tabEnterNewClient.AddTab( new TabItem( "Contact / Overig", _contactPanel ) );
			_tabEnterNewClient.AddTab( new TabItem( "Btw en facturatie", _billingOptionsPanel ) );
			_tabEnterNewClient.AddTab( new TabItem( "Memo", _memoPanel ) );

			if ( ClientLogic.ExtraFieldsExists || ClientLogic.TagsExist )
			{
				_extraFieldsAndLabelsPanel = new ClientExtraFieldsAndLabels( _newClient );
				_tabEnterNewClient.AddTab( new TabItem( "Extra velden", _extraFieldsAndLabelsPanel ) );
			}

			_tabEnterNewClient.TabChangedEvent += TabChanged_EventHandler;
		}

		/// <summary>
		/// The three radio buttons sit in their own Panel so that WinForms groups them apart from
		/// the party radio buttons on this panel. Returns y moved down one line.
		/// </summary>
		private int CreateProDeoControls( int y )
		{
			_labelProDeo = GuiMethods.CreateLabel( "Toevoeging", 0, y );

			_panelProDeo = new Panel() { Size = new Size( Width - DpiAwareX( 90 ), _y20 ), Location = new Point( DpiAwareX( 90 ), y ) };

			var width = DpiAwareX( 70 );

			_radioProDeoGranted = GuiMethods.CreateRadioButton( "ja", 0, 0, width );
			_radioPayingClient = GuiMethods.CreateRadioButton( "nee", width, 0, width );
			_radioProDeoRequested = GuiMethods.CreateRadioButton( "nog onbekend", 2 * width, 0, 2 * width );
			_panelProDeo.Controls.Add( _radioProDeoGranted );
			_panelProDeo.Controls.Add( _radioProDeoRequested );
			_panelProDeo.Controls.Add( _radioPayingClient );
			Controls.Add( _labelProDeo );
			Controls.Add( _panelProDeo );

			// An integer that matches none of the three Trivalent values leaves all three buttons
			// unchecked; ProDeo then falls through to Unset.
			var proDeoSetting = (Trivalent)Configuration.Instance.GetSettingAsInteger( "CasesLegalAid", 0 );
			_radioProDeoGranted.Checked = proDeoSetting == Trivalent.True;
			_radioPayingClient.Checked = proDeoSetting == Trivalent.False;
			_radioProDeoRequested.Checked = proDeoSetting == Trivalent.Unset;

			y += _lineHeight;

			return y;
		}

		/// <summary>
		/// The reference typed here is passed to AddParty or UpdateClientRelationship in
		/// WriteProperties.
		/// </summary>
		private int CreateReferenceField( int y )
		{
			_labelYourReference = GuiMethods.CreateLabel( "Referentie", 0, y );
			_textYourReference = GuiMethods.CreateTextBox( DpiAwareX( 90 ), y, _x200 );
			_labelYourReferenceExplanation = GuiMethods.CreateLabel( "(zoals toegekend door deze relatie)", DpiAwareX( 290 ), y );

			Controls.Add( _labelYourReference );
			Controls.Add( _textYourReference );
			Controls.Add( _labelYourReferenceExplanation );

			y += _lineHeight;

			return y;
		}

		/// <summary>
		/// Both party radio buttons sit directly on this panel, so checking one unchecks the other;
		/// each click runs RadioClicked to swap the visible input area. The role starts at 0, and
		/// every change of role re-evaluates whether the legal-aid controls are shown.
		/// </summary>
		private int CreateClientControls( int y )
		{
			var labelParty = GuiMethods.CreateLabel( "Partij", 0, y );

			_radioNewClient = GuiMethods.CreateRadioButton( "nieuwe relatie", DpiAwareX( 90 ), y, _x100 );
			_radioNewClient.Checked = true;
			_radioNewClient.Click += ( sender, e ) => { RadioClicked(); };

			_radioClientExists = GuiMethods.CreateRadioButton( "bestaande relatie", DpiAwareX( 190 ), y, DpiAwareX( 150 ) );
			_radioClientExists.Name = "_radioClientExists";
			_radioClientExists.Click += ( sender, e ) => { RadioClicked(); };

			Controls.Add( labelParty );
			Controls.Add( _radioNewClient );
			Controls.Add( _radioClientExists );

			y += _lineHeight;

			var labelRole = GuiMethods.CreateLabel( "Rol", 0, y );

			_roleChoice = new CaseClientRoleChoice();
			_roleChoice.Top = y;
			_roleChoice.Left = DpiAwareX( 87 );
			_roleChoice.Width = DpiAwareX( 150 );
			_roleChoice.Value = 0;
			_roleChoice.ValueChanged += OnRoleChoiceValueChanged;

			Controls.Add( labelRole );
			Controls.Add( _roleChoice );

			y += _lineHeight;
			return y;
		}

		#region PanelRoutines

		/// <summary>
		/// Insolvency always overrides to hidden. The null check covers the case where the controls
		/// were never built because the module is off or no paint has happened yet.
		/// </summary>
		private void ShowProDeo( bool isVisible )
		{
			if ( _isInsolventie )
			{
				isVisible = false;
			}

			if ( _labelProDeo != null )
			{
				_labelProDeo.Visible = isVisible;
				_panelProDeo.Visible = isVisible;
			}
		}

		#endregion

		/// <summary>
		/// Repeated calls keep the existing client, so _clientId keeps pointing at the same id.
		/// </summary>
		private void InitClient()
		{
			if ( _newClient != null )
			{
				return;
			}

			_newClient = new Client();
			_clientId = _newClient.Id;
		}

		private void TabChanged_EventHandler( object sender, TabChangedEventArgs e )
		{
			if ( _tabEnterNewClient.GetPanel( _tabEnterNewClient.SelectedTab ) == _billingOptionsPanel )
			{
				// we will write to client, because if we have selected a standard invoice adress from a new client,
				// this only loads the adress into the client
				_contactPanel.WriteProperties( BusinessObject );
			}
		}

		/// <summary>
		/// CheckSetPercentageStep runs on every paint; the layout is built only once. Rows are
		/// stacked downward, and the tabs fill the rest, e.g. with the legal-aid module the tabs
		/// start at 3 × _lineHeight + _y5, and without it at 2 × _lineHeight + _y5.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			CheckSetPercentageStep();
			if (_initialized)
			{
				return;
			}

			int nextLine = 0;
			nextLine = CreateClientControls(nextLine);

			if (Configuration.Instance.ModuleProDeo)
			{
				nextLine = CreateProDeoControls(nextLine);
			}

			nextLine = CreateReferenceField(nextLine);

			nextLine += _y5;

			InitAndCreateTabs(nextLine);

			_initialized = true;
		}

		#region EventHandlers

		/// <summary>
		/// Clicks before the first paint has built both input areas are ignored.
		/// </summary>
		private void RadioClicked()
		{
			if (_tabEnterNewClient == null || _searchClientPanel == null)
			{
				return;
			}

			_tabEnterNewClient.Visible = _radioNewClient.Checked;
			_searchClientPanel.Visible = _radioClientExists.Checked;
		}

		/// <summary>
		/// The legal-aid choice is offered only for role 0.
		/// </summary>
		private void OnRoleChoiceValueChanged(object sender, EventArgs e)
		{
			ShowProDeo(_roleChoice.Value == 0);
			CheckSetPercentageStep();
		}

		#endregion

		/// <summary>
		/// Counts the non-null sibling panels and enables Next only from two upward, e.g. [p1,
		/// null] gives 1 and disables it, while [p1, p2] enables it.
		/// </summary>
		private void CheckSetPercentageStep()
		{
			if ( _addClientToCasePanels == null )
			{
				return;
			}

			int panelCount = 0;
			foreach ( AddClientToCasePanel panel in _addClientToCasePanels )
			{
				if ( panel != null )
				{
					panelCount++;
				}
			}

			_wizardForm.NextButtonEnabled = panelCount > 1;
		}

		/// <summary>
		/// A client picked in the search panel supplies the id. In new-client mode every tab is
		/// written into _newClient without saving it. If neither yields an id, the case is left
		/// unchanged.
		/// </summary>
		public override void WriteProperties( Case newCase )
		{
			// Not SaveClient(); because we don't want to save unnecessarily

			if ( IsActiveSearchClientPanel && _searchClientPanel.ClientId != Guid.Empty )
			{
				_clientId = _searchClientPanel.ClientId;
			}

			if ( IsActiveNewClientTab ) // create new client
			{
				InitClient();
				_clientId = _newClient.Id;
				_clientPanel.WriteProperties( _newClient );
				_addressPanel.WriteProperties( _newClient );
				_contactPanel.WriteProperties( _newClient );
				_memoPanel.WriteProperties( _newClient );
				if ( _extraFieldsAndLabelsPanel != null )
				{
					_extraFieldsAndLabelsPanel.WriteProperties( _newClient );
				}
				_billingOptionsPanel.WriteProperties( _newClient );
			}

			if ( _clientId == Guid.Empty )
			{
				return;
			}

			// No ratio box gives 1, and a negative value falls back to 1, e.g. -2 becomes 1, while
			// 0.5 and 0 are kept as they are.
			var clientRatio = TextClientRatio == null ? 1m : TextClientRatio.DecimalValue >= 0 ? TextClientRatio.DecimalValue : 1;

			if ( _relationshipId == Guid.Empty )
			{
				_relationshipId = newCase.AddParty( _clientId, clientRatio, ProDeo, RoleNumber, _textYourReference.Text, Guid.Empty );
			}
			else
			{
				newCase.UpdateClientRelationship( _relationshipId, _clientId, clientRatio, ProDeo, RoleNumber, _textYourReference.Text, Guid.Empty, null, null );
			}
		}

		/// <summary>
		/// Returns false without saving when the debtor code check fails. In search mode, or before
		/// any new client exists, it returns true without doing anything.
		/// </summary>
		public bool SaveClient()
		{
			if ( IsActiveNewClientTab && _newClient != null )
			{
				if ( !ClientLogic.CheckDebtorCode( _newClient ) )
				{
					return false;
				}
				_newClient.Save();
			}
			return true;
		}

		/// <summary>
		/// This panel only writes into a case; filling it from a case is not supported.
		/// </summary>
		public override void ReadProperties( Case newCase )
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// In search mode, having no client selected is the only error. In new-client mode the tab
		/// panels are checked in order, and the first result that is not Valid (a warning included)
		/// selects its tab and is returned. Cast throws if a tab holds a panel that is not a
		/// WizardPanel.
		/// </summary>
		public override DataValidation ValidateUserInput()
		{
			var dv = new DataValidation();

			if ( IsActiveSearchClientPanel )
			{
				Guid clientId = Guid.Empty;
				if ( clientId.Equals( _searchClientPanel.ClientId ) )
				{
					dv.AddMessage( "U heeft geen relatie geselecteerd.", DataValidationEnumeration.Invalid );
				}

				return dv;
			}
			else  // new client
			{
				foreach (WizardPanel panel in _tabEnterNewClient.Panels.Cast<WizardPanel>())
				{
					dv = panel.ValidateUserInput();
					if (dv.Validation != DataValidationEnumeration.Valid)
					{
						_tabEnterNewClient.SelectTab(panel);
						return dv;
					}
				}
			}
			return dv;
		}

		#region Properties

		/// <summary>
		/// False when the module is off or under insolvency; otherwise the checked button decides,
		/// with Unset when none is checked or the buttons were never created.
		/// </summary>
		private Trivalent ProDeo
		{
			get
			{
				if ( !Configuration.Instance.ModuleProDeo || IsInsolventie )
				{
					return Trivalent.False;
				}
				if ( _radioProDeoGranted != null && _radioProDeoGranted.Checked )
				{
					return Trivalent.True;
				}
				if ( _radioProDeoRequested != null && _radioProDeoRequested.Checked )
				{
					return Trivalent.Unset;
				}
				if ( _radioPayingClient != null && _radioPayingClient.Checked )
				{
					return Trivalent.False;
				}
				return Trivalent.Unset;
			}
		}

		public bool IsActiveSearchClientPanel
		{
			get
			{
				return _searchClientPanel != null && _searchClientPanel.Visible;
			}
		}

		public bool IsActiveNewClientTab
		{
			get
			{
				return _tabEnterNewClient != null && _tabEnterNewClient.Visible;
			}
		}

		/// <summary>
		/// Setting the value updates visibility at once, treating a role choice that does not exist
		/// yet as role 0.
		/// </summary>
		public bool IsInsolventie
		{
			get
			{
				return _isInsolventie;
			}
			set
			{
				_isInsolventie = value;
				ShowProDeo( _roleChoice == null || _roleChoice.Value == 0 );
			}
		}

		public int RoleNumber
		{
			get
			{
				return _roleChoice == null ? 0 : _roleChoice.Value;
			}
		}

		public Role Role
		{
			get
			{
				return Role.GetByNumber( RoleNumber );
			}
		}

		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		/// <summary>
		/// In search mode this gives the live selection, which can be Empty; otherwise it gives the
		/// stored id.
		/// </summary>
		public Guid ClientId
		{
			get
			{
				if ( IsActiveSearchClientPanel )
				{
					return _searchClientPanel.ClientId;
				}
				else
				{
					return _clientId;
				}
			}
		}

		/// <summary>
		/// For a new client a temporary Client is filled from the client panel, so the name is
		/// available before saving; returns empty when neither source exists.
		/// </summary>
		public string ClientName
		{
			get
			{
				if ( IsActiveSearchClientPanel && _searchClientPanel.ClientId != Guid.Empty )
				{
					var c = new Client( _searchClientPanel.ClientId );
					return c.LastNameFirstName;
				}
				else
				{
					// this is the only case where we can have a none loaded new clientsuntil save
					if ( _clientPanel != null )
					{
						var c = new Client();
						_clientPanel.WriteProperties( c );
						return c.LastNameFirstName;
					}
				}
				return string.Empty;
			}
		}

		public FlatTextBox TextClientRatio
		{
			get
			{
				return _textClientRatio;
			}
			set
			{
				_textClientRatio = value;
			}
		}

		public AddClientToCasePanel[] AddClientToCasePanels { get => _addClientToCasePanels; set => _addClientToCasePanels = value; }
		/// <summary>
		/// In search mode this returns a fresh Client loaded by id on each call; otherwise it
		/// returns _newClient, creating it and filling it from the client panel on the first
		/// access. Assigning throws.
		/// </summary>
		public IBusinessObject BusinessObject
		{
			get
			{
				if ( IsActiveSearchClientPanel && _searchClientPanel.ClientId != Guid.Empty )
				{
					return new Client( ClientId );
				}
				else
				{
					if ( _newClient == null )
					{
						InitClient();
						_clientPanel.WriteProperties( _newClient );
					}
					return _newClient;
				}
			}
			set { throw new InvalidOperationException(); }
		}
		#endregion
	}
}
