/*
 * Edits a company of the office through one panel of six text boxes, used both for adding
 * companies one after another and for editing one company. ReadProperties fills the boxes from a
 * Company, and WriteProperties copies the trimmed text back. ValidateUserInput checks only the two
 * bank accounts. Save runs that check, fills a new Company, runs the company's own validation and
 * saves it. Save stops with false whenever the user does not accept the messages of either check.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.CompanyGui
{
	/// <summary>A company of the office (structure "Companies"): names, VAT and trade register number, bank accounts.</summary>
	internal class CompanyPanel : WizardPanel, IRepetitiveInputPanel
	{
		/// <summary>
		/// Each box is created once in the constructor; Clean and the read and write methods all
		/// work on these same six boxes.
		/// </summary>
		private readonly FlatTextBox _textShortName, _textFullName, _textVatNumber, _textTradeRegisterNumber, _textBank1, _textBank2;

		public CompanyPanel()
		{
			// The local function places a label and a box on row y, then moves y down one line.
			// The order of the calls below therefore sets both the order on screen and the order
			// in which Enter moves between fields.
			int y = 0;
			FlatTextBox Box(string caption, int width)
			{
				Controls.Add(GuiMethods.CreateLabel(caption, 0, y));
				FlatTextBox box = GuiMethods.CreateTextBox(_x150, y, width);
				Controls.Add(box);
				_enterKeyList.Add(box);
				y += _lineHeight;
				return box;
			}
			_textShortName = Box("Afkorting", _x75);
			_textFullName = Box("Naam", _x300);
			_textVatNumber = Box("Btw-nummer", _x200);
			_textTradeRegisterNumber = Box("KvK-nummer", _x200);
			_textBank1 = Box("Bankrekening (IBAN)", _x200);
			_textBank2 = Box("Tweede bankrekening", _x200);
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			// Any object that is not a Company leaves the boxes as they are.
			if (!(obj is Company company)) return;
			_textShortName.Text = company.ShortName;
			_textFullName.Text = company.FullName;
			_textVatNumber.Text = company.VatNumber;
			_textTradeRegisterNumber.Text = company.TradeRegisterNumber;
			_textBank1.Text = company.BankAccount1;
			_textBank2.Text = company.BankAccount2;
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			if (!(obj is Company company)) return;
			// Values are trimmed, so a field holding only spaces is stored as an empty string.
			company.ShortName = _textShortName.Text.Trim();
			company.FullName = _textFullName.Text.Trim();
			company.VatNumber = _textVatNumber.Text.Trim();
			company.TradeRegisterNumber = _textTradeRegisterNumber.Text.Trim();
			company.BankAccount1 = _textBank1.Text.Trim();
			company.BankAccount2 = _textBank2.Text.Trim();
		}

		public override DataValidation ValidateUserInput()
		{
			var validation = new DataValidation();
			// Only the two bank fields are checked here; the rules on the other fields come from
			// company.Validate in Save.
			foreach (FlatTextBox box in new[] { _textBank1, _textBank2 })
				UriosCommon.BusinessLayer.Configuration.Instance.ValidateOfficeSetting("Iban", box.Text, validation);
			return validation;
		}

		public void Clean()
		{
			foreach (FlatTextBox box in new[] { _textShortName, _textFullName, _textVatNumber, _textTradeRegisterNumber, _textBank1, _textBank2 })
				box.Text = string.Empty;
		}

		public bool Save()
		{
			// The input is checked before a Company exists. Then WriteProperties fills a fresh
			// object, so each successful call adds a new company rather than changing an existing
			// one.
			if (!ValidateUserInput().ShowMessages()) return false;
			var company = new Company();
			WriteProperties(company);
			// An entity rule that is not accepted returns false before Save, so nothing is stored.
			if (!company.Validate().ShowMessages()) return false;
			company.Save();
			return true;
		}
	}

	internal class EnterCompanies : EnterItems
	{
		/// <summary>
		/// The base receives the window caption and the panel that it shows again for every new
		/// company.
		/// </summary>
		public EnterCompanies() : base("Ondernemingen invoeren", new CompanyPanel()) { }
	}

	internal class EditCompany : EditItem
	{
		/// <summary>
		/// The base receives the captions and the Company loaded from id; the same panel type
		/// serves both adding and editing.
		/// </summary>
		public EditCompany(Guid id)
			: base("Onderneming bewerken", "Verwijder onderneming", "Onderneming", new Company(id), new CompanyPanel()) { }
	}
}
