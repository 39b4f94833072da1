/*
 * Builds the client contact-details panel: eight typed phone, mobile, fax and e-mail rows, then
 * optional category and debtor-number fields and a trade register number. When the Wwft module is
 * on, it adds five identity-document rows, each with a date, a file path, a browse button and an
 * open button. ReadProperties copies a client's data into the controls and stores each existing
 * record's Id in the control's Tag. WriteProperties later uses that Tag to choose between adding,
 * updating and removing the record. Every input box is added to _enterKeyList in layout order.
 */
using System;
using System.Windows.Forms;
using ZenvaVex.Properties;
using Norlania.Library.DataTypes;
using Norlania.BusinessLogic;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer;
using Norlania.GUI;

namespace ZenvaVex.Forms.ClientGui
{
	class ContactPanel : ClientWizardPanel
	{
		DetailLabel[] _detailType;
		DetailLabel[] _detailWwftType;
		/// <summary>
		/// Parallel by index to _detailType and _detailWwftType; the date and file arrays stay null
		/// unless the Wwft module is enabled.
		/// </summary>
		FlatTextBox[] _detailValue, _detailDateValue, _detailFileValue;
		FlatTextBox _textDebtorCode;
		int _defaultWidth;
		FlatTextBox _textTradeRegisterNumber;
		FlatTextBox _textCategory;
		CoupleData _searchCategory;
		Form _parentForm;
		/// <summary>
		/// Offset added to the generated debtor number in InitializeNumberField; zero shows the
		/// generated number unchanged.
		/// </summary>
		int _clientNumber;

		public ContactPanel(Form parentForm, int clientNumber)
		{
			_parentForm = parentForm;
			_clientNumber = clientNumber;
			NorlaniaScrollablePanel panel = new NorlaniaScrollablePanel();
			panel.Width = DpiAwareX(490);
			panel.Height = DpiAwareY(260);
			panel.Dock = DockStyle.Fill;

			_detailType = new DetailLabel[8];
			_detailValue = new FlatTextBox[8];

			int y = 0;
			_enterKeyList = new EnterControlList();
			_defaultWidth = DpiAwareX(125);

			// Each row puts the type label at x 0 and the value box just right of it, then moves y
			// down one line height, so the rows stack at fixed spacing.
			for (int i = 0; i < _detailType.Length; i++)
			{
				_detailType[i] = new DetailLabel();
				_detailType[i].Top = y;
				_detailType[i].Width = _defaultWidth;

				panel.AddControl(_detailType[i]);

				_detailValue[i] = GuiMethods.CreateTextBox(_defaultWidth + _x5, y, _x200);
				panel.AddControl(_detailValue[i]);
				_enterKeyList.Add(_detailValue[i]);

				y += _lineHeight;
			}

			// Default pairing of two rows per type; ReadProperties overwrites these with the
			// client's actual contact types.
			_detailType[0].Type = ContactInformationTypeEnumeration.Telephone;
			_detailType[1].Type = ContactInformationTypeEnumeration.Telephone;
			_detailType[2].Type = ContactInformationTypeEnumeration.Mobile;
			_detailType[3].Type = ContactInformationTypeEnumeration.Mobile;
			_detailType[4].Type = ContactInformationTypeEnumeration.Fax;
			_detailType[5].Type = ContactInformationTypeEnumeration.Fax;
			_detailType[6].Type = ContactInformationTypeEnumeration.Email;
			_detailType[7].Type = ContactInformationTypeEnumeration.Email;

			// Adds one blank line between the contact rows and the fields that follow.
			y += _lineHeight;

			// add category field
			y = InitializeCategoryField(y, panel);

			// add debtor code field
			y = InitializeNumberField(y, panel);

			// add trade register number
			Label labelTradeRegisterNumber = GuiMethods.CreateLabel("KvK-nummer", 0, y);
			_textTradeRegisterNumber = GuiMethods.CreateTextBox(_defaultWidth + _x5, y, _x200);

			panel.AddControl(labelTradeRegisterNumber);
			panel.AddControl(_textTradeRegisterNumber);
			_enterKeyList.Add(_textTradeRegisterNumber);

			y += _lineHeight;

			// The Wwft rows exist only when the module is on, and every later Wwft access checks
			// the same setting because the arrays are null otherwise.
			if (Configuration.Instance.ModuleWwft)
			{
				y += 2 * _lineHeight;

				_detailWwftType = new DetailLabel[5];
				_detailDateValue = new FlatTextBox[5];
				_detailFileValue = new FlatTextBox[5];
				string[] wwftLabels = { "Paspoort","Rijbewijs","Identiteitskaart","Uittreksel KvK", "Akte van oprichting", };
				int fileTextBoxWidth = DpiAwareX(120);
				int buttonHeight = _y25;

				panel.AddControl(GuiMethods.CreateLabel("Datum", _defaultWidth + _x5, y));
				panel.AddControl(GuiMethods.CreateLabel("Bestand", _defaultWidth + fileTextBoxWidth + _x10, y));
				y += _lineHeight;

				for (int i = 0; i < _detailWwftType.Length; i++)
				{
					_detailWwftType[i] = new DetailLabel(wwftLabels);
					_detailWwftType[i].Top = y;
					_detailWwftType[i].Width = _defaultWidth;

					panel.AddControl(_detailWwftType[i]);

					_detailDateValue[i] = GuiMethods.CreateTextBox(_detailWwftType[i].Right + 5, y + DpiAwareY(2), fileTextBoxWidth);
					_detailDateValue[i].Type = FlatTextBoxType.Date;

					panel.AddControl(_detailDateValue[i]);
					_enterKeyList.Add(_detailDateValue[i]);

					_detailFileValue[i] = GuiMethods.CreateTextBox(_detailDateValue[i].Right + _x5, y + DpiAwareY(2), DpiAwareX(120));
					panel.AddControl(_detailFileValue[i]);
					_enterKeyList.Add(_detailFileValue[i]);

					Button selectFolderButton = GuiMethods.CreateButton("Bladeren ...", _detailFileValue[i].Right + _x5, y, fileTextBoxWidth, Resources.folder_explore);
					selectFolderButton.Click += OnSelectFolderClick;
					selectFolderButton.Height = buttonHeight;
					// The browse button carries its own file box in Tag, so one shared handler
					// knows which box to fill; the open button instead carries the row index into
					// _detailFileValue.
					selectFolderButton.Tag = _detailFileValue[i];
					selectFolderButton.FlatAppearance.BorderSize = 0;
					panel.AddControl(selectFolderButton);

					Button openFileButton = GuiMethods.CreateButton("Open", selectFolderButton.Right + _x5, y, DpiAwareX(50));
					openFileButton.Click += OnOpenFileClick;
					openFileButton.Height = buttonHeight;
					openFileButton.Tag = i;
					openFileButton.FlatAppearance.BorderSize = 0;
					panel.AddControl(openFileButton);

					// Wwft rows advance by an extra _y5 beyond the usual line height.
					y += _lineHeight + _y5;
				}

				// Same default order as the rows are built; ReadProperties replaces these with the
				// client's stored document types.
				_detailWwftType[0].DocumentType = WwftDocumentType.Passport;
				_detailWwftType[1].DocumentType = WwftDocumentType.DriversLicense;
				_detailWwftType[2].DocumentType = WwftDocumentType.IdentificationCard;
				_detailWwftType[3].DocumentType = WwftDocumentType.CocStatement;
				_detailWwftType[4].DocumentType = WwftDocumentType.CoArticles;
				panel.AddControl(GuiMethods.CreateLabel(string.Empty, 0, y));
			}
			Controls.Add(panel);
		}

		private void OnSelectFolderClick(object sender, EventArgs e)
		{
			var (succeeded, fileName) = Tools.GetFileNameFromFileDialog(
				this,
				"Alle bestanden (*.*)|*.*|"
				+ "Pdf-bestand (*.pdf)|*.pdf|"
				+ "Afbeelding (*.bmp,*.gif,*.jpeg,*.jpg,*.jpe,*.png,*.tif,*.tiff)|*.bmp;*.gif;*.jpeg;*.jpg;*.jpe;*.png;*.tif;*.tiff",
				new OpenFileDialog());
			// On a cancelled or failed dialog the box is left unchanged; otherwise the chosen path
			// goes into the box found through the button's Tag.
			if (!succeeded)
				return;

			((sender as Button).Tag as FlatTextBox).Text = fileName;
		}

		private void OnOpenFileClick(object sender, EventArgs e)
		{
			Button button = sender as Button;
			int fileIndex = (int)button.Tag;
			string path = _detailFileValue[fileIndex].Text;
			// Hands the stored path to the shell, which opens it with the program associated with
			// its type; an empty box does nothing.
			if (!string.IsNullOrEmpty(path))
				System.Diagnostics.Process.Start(path);
		}

		private int InitializeCategoryField(int y, NorlaniaScrollablePanel panel)
		{
			// Without categories no row is added and y comes back unchanged, so the next field
			// moves up; _textCategory and _searchCategory then stay null, which ReadProperties and
			// WriteProperties check.
			if (!ClientLogic.CategoriesExists)
				return y;

			Label labelCategories = GuiMethods.CreateLabel("Relatiecategorie", 0, y);
			_textCategory = GuiMethods.CreateTextBox(_defaultWidth + _x5, y, _x200);

			// Links the category list to the text box, with the parent form as input form;
			// WriteProperties reads the selected category Guid from the box's Tag.
			_searchCategory = new CoupleData(ClientLogic.ClientCategories);
			_searchCategory.InputForm = _parentForm;
			_searchCategory.InputBox = _textCategory;

			panel.AddControl(labelCategories);
			panel.AddControl(_textCategory);
			_enterKeyList.Add(_textCategory);

			return y + _lineHeight;
		}

		private int InitializeNumberField(int y, NorlaniaScrollablePanel panel)
		{
			Configuration.NumberMethod method = Configuration.Instance.ClientNumberMethod;

			// With automatic numbering switched off there is no debtor-number field at all, and
			// _textDebtorCode stays null.
			if (method == Configuration.NumberMethod.DontAutoGenerate)
				return y;

			Label labelDebtorCode = GuiMethods.CreateLabel("Debiteurnr", 0, y);
			_textDebtorCode = GuiMethods.CreateTextBox(_defaultWidth + _x5, y, _x200);

			panel.AddControl(labelDebtorCode);
			panel.AddControl(_textDebtorCode);
			_enterKeyList.Add(_textDebtorCode);

			if (method == Configuration.NumberMethod.MonthlyIncreaseNumbering)
			{
				string currentNumber = NumberGenerator.Instance.GenerateNewClientNumber(DateTime.Today);
				if (_clientNumber == 0)
					_textDebtorCode.Text = currentNumber;
				else
				{
					// For a nonzero offset the generated number is parsed as an int, the offset is
					// added and the result is left-padded with zeros to the original length:
					// "00120" with offset 3 gives 123 and then "00123".
					_textDebtorCode.Text = (int.Parse(currentNumber) + _clientNumber).ToString().PadLeft(currentNumber.Length, '0');
				}
			}
			return y + _lineHeight;
		}		

		public override void ReadProperties(Client client)
		{
			// Only the first eight main contact entries fit; the loop stops at whichever runs out
			// first, and unused rows keep their default type, empty text and null Tag.
			var iterator = client.GetMainContactInfo().GetEnumerator();
			iterator.Reset();

			for (int i = 0; i < _detailValue.Length; i++)
			{
				if (!iterator.MoveNext())
					break;

				_detailType[i].Type = iterator.Current.Type;
				_detailValue[i].Text = iterator.Current.Value;
				_detailValue[i].Tag = iterator.Current.Id;
			}

			if (_textDebtorCode != null)
				_textDebtorCode.Text = client.Number;

			_textTradeRegisterNumber.Text = client.TradeRegisterNumber;

			if(_searchCategory != null)
				_searchCategory.SetId(client.CategoryId);

			if (Configuration.Instance.ModuleWwft)
			{
				// Same pattern for up to five Wwft documents; both the date and the file box carry
				// the document Id, but WriteProperties only looks at the file box's Tag.
				var wwftIterator = client.GetAllWwftDocument().GetEnumerator();
				wwftIterator.Reset();

				for (int i = 0; i < _detailDateValue.Length; i++)
				{
					if (!wwftIterator.MoveNext())
						break;

					_detailWwftType[i].DocumentType = wwftIterator.Current.DocumentType;
					_detailDateValue[i].DateValue = wwftIterator.Current.Date;
					_detailDateValue[i].Tag = wwftIterator.Current.Id;
					_detailFileValue[i].Text = wwftIterator.Current.FileName;
					_detailFileValue[i].Tag = wwftIterator.Current.Id;
				}
			}
		}
		public override void WriteProperties(Client client)
		{
			for (int i = 0; i < _detailValue.Length; i++)
			{
				// Tag null with text means a new contact, and the returned Id is stored so a later
				// call updates it instead of adding it again. Tag set with text updates, Tag set
				// with empty text removes, and an empty row without Tag is skipped.
				if (_detailValue[i].Tag == null && _detailValue[i].TextLength > 0)
				{
					_detailValue[i].Tag = client.AddContact(_detailType[i].Type, _detailValue[i].Text);
				}
				else if (_detailValue[i].Tag != null && _detailValue[i].TextLength > 0)
				{
					client.UpdateContact((Guid)_detailValue[i].Tag, _detailType[i].Type, _detailValue[i].Text);
				}
				else if (_detailValue[i].Tag != null && _detailValue[i].TextLength == 0)
				{
					client.RemoveContact((Guid)_detailValue[i].Tag);
				}
			}

			if (_textDebtorCode != null)
				client.Number = _textDebtorCode.Text.Trim();

			client.TradeRegisterNumber = _textTradeRegisterNumber.Text;
			// Guid.Empty stands for no category, both when the field does not exist and when
			// nothing is chosen.
			client.CategoryId = _textCategory == null || _textCategory.Tag == null ? Guid.Empty : (Guid)_textCategory.Tag;

			if (Configuration.Instance.ModuleWwft)
			{
				for (int i = 0; i < _detailFileValue.Length; i++)
				{
					// A document row is driven by its file box alone: an empty file path removes
					// an existing document even if a date is still filled in.
					if (_detailFileValue[i].Tag == null && _detailFileValue[i].TextLength > 0)
					{
						_detailFileValue[i].Tag = client.AddWwftDocument(_detailWwftType[i].DocumentType,  _detailDateValue[i].DateValue, _detailFileValue[i].Text);
					}
					else if (_detailFileValue[i].Tag != null && _detailFileValue[i].TextLength > 0)
					{
						client.UpdateWwftDocument((Guid)_detailFileValue[i].Tag, _detailWwftType[i].DocumentType, _detailDateValue[i].DateValue, _detailFileValue[i].Text);
					}
					else if (_detailFileValue[i].Tag != null && _detailFileValue[i].TextLength == 0)
					{
						client.RemoveWwftDocument((Guid)_detailFileValue[i].Tag);
					}
				}
			}
		}

		public override DataValidation ValidateUserInput()
		{
			DataValidation result = new DataValidation();

			for (int i = 0; i < _detailType.Length; i++)
			{
				// Only e-mail rows are checked, and an empty box passes; a malformed address is
				// flagged as Suspicious.
				if (_detailType[i].Type == ContactInformationTypeEnumeration.Email)
				{
					if (!string.IsNullOrEmpty(_detailValue[i].Text) && !MailTools.ValidateEmailAddress(_detailValue[i].Text))
					{
						string explanation = string.Format("Het door u ingevoerde e-mailadres {0} is geen geldig e-mailadres.", _detailValue[i].Text);
						result.AddMessage(explanation, DataValidationEnumeration.Suspicious);
					}
				}
			}
			return result;
		}
	}
}
