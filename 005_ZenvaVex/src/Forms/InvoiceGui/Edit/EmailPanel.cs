/*
 * Lets the user choose between the default e-mail and a custom one for an invoice or reminder, and
 * edits the custom message's addresses, subject, up to three attachments and body. ReadProperties
 * stores the IHasEmail object and fills the fields, either from its saved Email or from the
 * defaults. Because it stops while the fields do not exist yet, OnCreateControl builds them and
 * then calls it again. ValidateUserInput checks the fields only when the custom option is chosen.
 * WriteProperties either deletes the saved Email or fills and saves one linked to the same object,
 * and each browse button carries its target text box in Tag, so one click handler serves all three
 * attachment rows.
 */
using System;
using System.Windows.Forms;

using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using Norlania.Library.Converters;
using SpiceLogic.WinHTMLEditor.WinForm;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer;

namespace ZenvaVex.Forms.InvoiceGui.Edit
{
	/// <summary>
	/// The EmailPanel allows users to control the e-mail messages
	/// to be sent to the client for either an invoice or a reminder.
	/// </summary>
	class EmailPanel : WizardPanel
	{
		/// <summary>
		/// Fixed number of attachment rows. The three arrays below are sized by it, and
		/// ReadProperties and WriteProperties map indexes 0 to 2 onto AttachmentOne to
		/// AttachmentThree, so changing it also means changing those mappings.
		/// </summary>
		private const int	_maxAttachments		= 3;
		/// <summary>
		/// Largest accepted file in bytes: 2560 * 1024 = 2,621,440, which OnSelectFolderClick shows
		/// to the user as 2.5 MiB (2621440 / 1024 / 1024).
		/// </summary>
		private const long	_maxAttachmentSize	= 2560 * 1024; // 2.5 MiB
		/// <summary>
		/// Parallel arrays: index i holds the text box, label and browse button of attachment row i
		/// + 1.
		/// </summary>
		private readonly FlatTextBox[] _textAttachment = new FlatTextBox[_maxAttachments];
		private readonly Label[] _labelAttachment = new Label[_maxAttachments];
		private readonly Button[] _buttonBrowseAttachment = new Button[_maxAttachments];
		#region Variables

		// Panel controls
		private EnterControlList _enterList;

		// User input variables
		private IHasEmail						_invoiceOrReminder;
		private FlatTextBox						_textTo;
		private FlatTextBox						_textCc;
		private FlatTextBox						_textBcc;
		private FlatTextBox						_textSubject;
		/// <summary>
		/// Body text from the language setting. Whether it holds HTML decides which body editor
		/// OnCreateControl builds, and it is the default body in ReadProperties.
		/// </summary>
		private string							_htmlBody;
		private RadioButton						_radioDefaultEmail;
		private RadioButton						_radioCustomEmail;
		/// <summary>
		/// Body editor, either the HTML editor or a multiline FlatTextBox. The rest of the class
		/// tells them apart by casting, not by a flag.
		/// </summary>
		private Control						_textBox;
		private Label							_labelTo;
		private Label							_labelCC;
		private Label							_labelBCC;
		private Label							_labelSubject;
		#endregion

		#region Operations

		/// <summary>
		/// Checks the fields only when the custom radio is checked; with the default message
		/// chosen, the result holds no messages. A missing To address or subject is an error, while
		/// an address that MailTools rejects is only a warning. Cc and Bcc are checked only when
		/// filled in.
		/// </summary>
		public override DataValidation ValidateUserInput()
		{
			DataValidation dv = new DataValidation();

			if (this._radioCustomEmail != null && this._radioCustomEmail.Checked)
			{
				if (string.IsNullOrWhiteSpace(this._textTo?.Text))
				{
					dv.AddMessage("U heeft geen e-mailadres voor " +
						"de geaddresseerde ingevuld in het veld Aan.", DataValidationEnumeration.ERROR);
				}
				else if (!UriosCommon.MailTools.ValidateEmailAddress(this._textTo.Text))
				{
					dv.AddMessage("Het ingevulde e-mailadres voor de geaddresseerde" +
						" (" + this._textTo.Text + ") is geen geldig e-mailadres.",
						DataValidationEnumeration.WARNING);
				}

				if (!string.IsNullOrEmpty(this._textCc?.Text) &&
					!UriosCommon.MailTools.ValidateEmailAddress(this._textCc.Text))
				{
					dv.AddMessage("Het ingevulde e-mailadres voor de kopie (cc)" +
						" (" + this._textCc.Text + ") is geen geldig e-mailadres.",
						DataValidationEnumeration.WARNING);
				}

				if (!string.IsNullOrEmpty(this._textBcc?.Text) &&
					!UriosCommon.MailTools.ValidateEmailAddress(this._textBcc.Text))
				{
					dv.AddMessage("Het ingevulde e-mailadres voor de blinde kopie (bcc)" +
						" (" + this._textBcc.Text + ") is geen geldig e-mailadres.",
						DataValidationEnumeration.WARNING);
				}

				if (string.IsNullOrWhiteSpace(this._textSubject?.Text))
				{
					dv.AddMessage("U heeft geen onderwerp" +
						" voor de e-mail ingevuld.", DataValidationEnumeration.ERROR);
				}
			}

			return dv;
		}

		#endregion

		#region Method overrides

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			this._enterList = new EnterControlList();

			// Rows are laid out from the top, adding one line height per row. That gives two radio
			// rows, four address and subject rows and three attachment rows, so the body editor
			// starts nine lines down and takes the remaining height.
			int top = 0;
			int rightMostX = this._x300;
			int textBoxLeft = this.DpiAwareX(70);
			int buttonSelectFolderWidth = this.DpiAwareX(120);

			// Radio buttons
			this._radioDefaultEmail = GuiMethods.CreateRadioButton("Gebruik standaard e-mailbericht", 0, top, this._x200);
			this._radioDefaultEmail.CheckedChanged += this.OnDefaultEmailCheckedChanged;
			Controls.Add(this._radioDefaultEmail);

			top += this._lineHeight;

			this._radioCustomEmail = GuiMethods.CreateRadioButton("Bewerk e-mailbericht voor deze declaratie/herinnering", 0, top, this._x400);
			Controls.Add(this._radioCustomEmail);

			top += this._lineHeight;

			// Text boxes
			this._labelTo = GuiMethods.CreateLabel("Aan", 0, top);
			Controls.Add(this._labelTo);

			this._textTo = GuiMethods.CreateTextBox(textBoxLeft, top, rightMostX);
			Controls.Add(this._textTo);

			this._enterList.Add(this._textTo);

			top += this._lineHeight;

			this._labelCC = GuiMethods.CreateLabel("Cc", 0, top);
			Controls.Add(this._labelCC);

			this._textCc = GuiMethods.CreateTextBox(textBoxLeft, top, rightMostX);
			Controls.Add(this._textCc);

			this._enterList.Add(this._textCc);

			top += this._lineHeight;

			this._labelBCC = GuiMethods.CreateLabel("Bcc", 0, top);
			Controls.Add(this._labelBCC);

			this._textBcc = GuiMethods.CreateTextBox(textBoxLeft, top, rightMostX);
			Controls.Add(this._textBcc);

			this._enterList.Add(this._textBcc);

			top += this._lineHeight;

			this._labelSubject = GuiMethods.CreateLabel("Onderwerp", 0, top);
			Controls.Add(this._labelSubject);

			this._textSubject = GuiMethods.CreateTextBox(textBoxLeft, top, rightMostX);
			Controls.Add(this._textSubject);

			this._enterList.Add(this._textSubject);

			top += this._lineHeight;

			for (int i = 0; i < _maxAttachments; i++)
			{
				this._labelAttachment[i] = GuiMethods.CreateLabel(string.Format("Bijlage {0}", (i + 1)), 0, top);
				Controls.Add(this._labelAttachment[i]);

				this._textAttachment[i] = GuiMethods.CreateTextBox(textBoxLeft, top, rightMostX);
				Controls.Add(this._textAttachment[i]);

				this._enterList.Add(this._textAttachment[i]);

				// The button sits to the right of its text box and receives that box as Tag, which
				// is where OnSelectFolderClick writes the chosen path.
				this._buttonBrowseAttachment[i] = this.CreateSelectFolderButton(
					this._textAttachment[i].Right + this._x5, top, buttonSelectFolderWidth, this._textAttachment[i]);
				Controls.Add(this._buttonBrowseAttachment[i]);

				top += this._lineHeight;
			}

			// Reads _invoiceOrReminder.Client here, so ReadProperties must have stored the object
			// before the control is created. An invoice uses the EmailHTMLBody setting and
			// anything else the reminder setting, both in the client's language.
			this._htmlBody = Configuration.Instance.GetSettingAsLanguageString((this._invoiceOrReminder is ConceptInvoice ? "EmailHTMLBody" : "EmailReminderHTMLBody") , this._invoiceOrReminder.Client.Language);
			bool html = !StringTools.IsNullOrEmptyHtml(this._htmlBody);

			// An HTML editor is built only when the setting holds non-empty HTML; otherwise the
			// body is plain multiline text.
			this._textBox = html ? (Control) new WinFormHtmlEditorCustom() : new FlatTextBox() { MultiLine = true };
			this._textBox.Name = "textBodyMessage";
			this._textBox.Top = top;
			this._textBox.Width = this.Width;
			this._textBox.Height = this.Height - top;
			this._textBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
			this._textBox.Padding = new Padding(0, 0, 0, this._y50);
			Controls.Add(this._textBox);

			// The HTML editor gets a pay-online button; its URL and amount code depend on whether
			// an invoice or a reminder is edited.
			if(this._textBox is WinFormHtmlEditorCustom)
			{
				((WinFormHtmlEditorCustom)this._textBox).ShowPayOnlineButton();
				if (this._invoiceOrReminder is ConceptInvoice)
				{
					((WinFormHtmlEditorCustom)this._textBox).SetPayOnlineUrl("invoice.pay-online-url");
					((WinFormHtmlEditorCustom)this._textBox).SetPayableAmountCode("declaratie.tebetalen");
				}
				else
				{
					((WinFormHtmlEditorCustom)this._textBox).SetPayOnlineUrl("reminder.pay-online-url");
					((WinFormHtmlEditorCustom)this._textBox).SetPayableAmountCode("herinnering.bedrag");
				}
			}

			// The fields exist only from here on, so this repeats the fill that ReadProperties
			// skipped if it ran before control creation.
			if (this._invoiceOrReminder != null)
			{
				this.ReadProperties(this._invoiceOrReminder);
			}
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			this.ReadProperties(obj as IHasEmail);
		}

		/// <summary>
		/// Stores the object before the null check and then throws for null. The other overload
		/// passes null for any object that isn't IHasEmail. When the fields are not built yet it
		/// returns after storing, leaving the fill to OnCreateControl.
		/// </summary>
		public void ReadProperties(IHasEmail obj)
		{
			this._invoiceOrReminder = obj;
			if (this._invoiceOrReminder == null)
			{
				throw new ArgumentNullException("The object to edit is null or not a Invoice or Reminder.", "obj");
			}

			if (this._invoiceOrReminder == null || this._textTo == null) return;
			Email customEmail = this._invoiceOrReminder.Email;
			var wfhe = this._textBox as SpiceLogic.WinHTMLEditor.WinForm.WinFormHtmlEditor;
			// A saved Email means a custom message exists. Its fields are shown as stored, with
			// the body going to BodyHtml or Text depending on the editor type.
			if (customEmail != null)
			{
				this._radioCustomEmail.Checked = true;
				this._textTo.Text = customEmail.To;
				this._textCc.Text = customEmail.CC;
				this._textBcc.Text = customEmail.BCC;
				this._textSubject.Text = customEmail.Subject;
				this._textAttachment[0].Text = customEmail.AttachmentOne;
				this._textAttachment[1].Text = customEmail.AttachmentTwo;
				this._textAttachment[2].Text = customEmail.AttachmentThree;

				if (wfhe == null)
				{
					if (this._textBox != null)
						this._textBox.Text = customEmail.Body;
				}
				else if (wfhe != null)
				{
					wfhe.BodyHtml = customEmail.Body;
				}
			}
			else
			{
				// Without a saved Email, the fields show the defaults supplied by the object and
				// the language settings, ready to edit if the user switches to a custom message.
				this._radioDefaultEmail.Checked = true;
				this._textTo.Text = this._invoiceOrReminder.GetEmailTo().ToString();
				this._textCc.Text = this._invoiceOrReminder.GetEmailCc().ToString();
				this._textBcc.Text = this._invoiceOrReminder.GetEmailBcc().ToString();

				this._textSubject.Text = Configuration.Instance.GetSettingAsLanguageString((this._invoiceOrReminder is ConceptInvoice ? "EmailSubject" : "EmailReminderSubject" ), this._invoiceOrReminder.Client.Language);

				if (string.IsNullOrEmpty(this._htmlBody))
				{
					if (this._textBox != null)
						this._textBox.Text = string.Empty;
				}
				else if (wfhe != null)
				{
					wfhe.BodyHtml = this._htmlBody;
				}
			}
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			// Does nothing until both the object and the fields exist, and accepts only the exact
			// instance ReadProperties stored. Both operands are interface-typed, so != compares
			// references.
			if (this._invoiceOrReminder == null || this._textTo == null) return;

			if (obj != this._invoiceOrReminder)
			{
				throw new ArgumentException("The object to write to is not the same" +
											" object we read from.", "obj");
			}

			Email customEmail = this._invoiceOrReminder.Email;
			// Choosing the default message removes a previously saved custom Email, and nothing is
			// saved in that case.
			if (this._radioDefaultEmail.Checked)
			{
				if (customEmail != null)
				{
					customEmail.Delete();
				}
			}
			else
			{
				var wfhe = this._textBox as SpiceLogic.WinHTMLEditor.WinForm.WinFormHtmlEditor;

				if (customEmail == null)
				{
					// Not yet available as Invoice property, create a new Email object
					customEmail = new Email();
				}

				customEmail.To = this._textTo.Text.Trim(' ', ',');
				customEmail.CC = this._textCc.Text.Trim(' ', ',');
				customEmail.BCC = this._textBcc.Text.Trim(' ', ',');
				customEmail.Subject = this._textSubject.Text.Trim();

				// Links the Email to its owner by Id. For an object that is neither a
				// ConceptInvoice nor a Reminder, no link is set.
				if (this._invoiceOrReminder is ConceptInvoice)
				{
					customEmail.InvoiceId = ((ConceptInvoice)this._invoiceOrReminder).Id;
				}
				else if (this._invoiceOrReminder is Reminder)
				{
					customEmail.ReminderId = ((Reminder)this._invoiceOrReminder).Id;
				}

				customEmail.AttachmentOne = this._textAttachment[0].Text.Trim();
				customEmail.AttachmentTwo = this._textAttachment[1].Text.Trim();
				customEmail.AttachmentThree = this._textAttachment[2].Text.Trim();

				if (wfhe == null)
				{
					customEmail.Body = this._textBox.Text.Trim();
					customEmail.IsBodyHtml = false;
				}
				else
				{
					// Local images are embedded as base64 before the body HTML is read. When the
					// editor is empty, Body keeps whatever value it already had, but IsBodyHtml is
					// still set to true.
					if (!string.IsNullOrEmpty(wfhe.BodyHtml))
					{
						wfhe.Content.EmbedLocalImagesAsBase64();
						customEmail.Body = wfhe.Content.GetBodyHtml(true);
					}
					customEmail.IsBodyHtml = true;
				}

				// Save runs only when ShowMessages on the validation result returns true.
				if (customEmail.Validate().ShowMessages())
				{
					customEmail.Save();
				}
			}
		}

		#endregion

		#region Private methods
		/// <summary>
		/// Handles changes of the default radio only. Every custom-message control, including the
		/// body editor, is made visible exactly when the custom radio is checked.
		/// </summary>
		private void OnDefaultEmailCheckedChanged(object sender, EventArgs e)
		{
			this._labelTo.Visible = this._radioCustomEmail.Checked;
			this._textTo.Visible = this._radioCustomEmail.Checked;

			this._labelCC.Visible = this._radioCustomEmail.Checked;
			this._textCc.Visible = this._radioCustomEmail.Checked;

			this._labelBCC.Visible = this._radioCustomEmail.Checked;
			this._textBcc.Visible = this._radioCustomEmail.Checked;

			this._labelSubject.Visible = this._radioCustomEmail.Checked;
			this._textSubject.Visible = this._radioCustomEmail.Checked;

			this._textBox.Visible = this._radioCustomEmail.Checked;

			for (int i = 0; i < _maxAttachments; i++)
			{
				this._labelAttachment[i].Visible = this._radioCustomEmail.Checked;
				this._textAttachment[i].Visible = this._radioCustomEmail.Checked;
				this._buttonBrowseAttachment[i].Visible = this._radioCustomEmail.Checked;
			}
		}

		/// <summary>
		/// Create a button for folder selection.
		/// </summary>
		/// <param name="left"> Button left. </param>
		/// <param name="top"> Button top.</param>
		/// <param name="width"> Button width. </param>
		/// <returns> The created button. </returns>
		private Button CreateSelectFolderButton(int left, int top, int width, object tag)
		{
			Button button = GuiMethods.CreateButton("Bladeren ...", left, top, width, global::ZenvaVex.Properties.Resources.folder_explore);
			button.Click += this.OnSelectFolderClick;
			button.Height = this._y20;
			// The tag is the text box that OnSelectFolderClick fills; the handler casts it back to
			// FlatTextBox.
			button.Tag = tag;
			button.FlatAppearance.BorderSize = 0;
			return button;
		}

		/// <summary>
		/// Opens a file dialog filtered to all files, PDF or image types. On cancel, the text box
		/// stays unchanged.
		/// </summary>
		private void OnSelectFolderClick(object sender, EventArgs e)
		{
			var (cancelOrOk, fileName) = UriosCommon.Tools.GetFileNameFromFileDialog(this, "Alle bestanden (*.*)|*.*|Pdf-bestand (*.pdf)|*.pdf|Afbeelding (*.bmp,*.gif,*.jpeg,*.jpg,*.jpe,*.png,*.tif,*.tiff)|*.bmp;*.gif;*.jpeg;*.jpg;*.jpe;*.png;*.tif;*.tiff", new OpenFileDialog());
			if (!cancelOrOk) return;

			try
			{
				// A file larger than _maxAttachmentSize is refused with a message and its path is
				// not stored. If reading the file's length throws, the size check is skipped and
				// the path is still stored.
				var file = new System.IO.FileInfo(fileName);
				if (file.Length > _maxAttachmentSize)
				{
					MessageBox.Show(string.Format("Bijlagen groter dan {0:F1} MiB niet toegestaan.", _maxAttachmentSize / 1024.0 / 1024.0));
					return;
				}
			}
            catch (Exception)
            {
				// ignored
            }

			(((Button)sender).Tag as FlatTextBox).Text = fileName;
		}
		#endregion
	}
}
