/*
 * Shows a small fixed dialog with one password box, or two when a new password is set. The OK
 * button has no DialogResult of its own, so OnOkClick decides whether the dialog closes with OK.
 * Cancel and Escape close it with Cancel. The caller reads Password after an OK result.
 */
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI;

namespace ZenvaVex.Forms
{
	/// <summary>
	/// Asks for a password; for a new one (newPassword) it is asked twice and the form only closes
	/// with OK when both are the same. Password holds what was typed.
	/// </summary>
	internal class EnterPasswordForm : UriosForm
	{
		private readonly TextBox _textPassword = new TextBox { UseSystemPasswordChar = true };
		private readonly TextBox _textRepeat = new TextBox { UseSystemPasswordChar = true };
		private readonly bool _newPassword;

		/// <summary>
		/// The parameterless form asks for an existing password, with a single box.
		/// </summary>
		public EnterPasswordForm() : this(false) { }

		public EnterPasswordForm(bool newPassword)
		{
			_newPassword = newPassword;
			Text = newPassword ? "Nieuw wachtwoord" : "Wachtwoord";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			// With Manual placement the form opens at whatever Location the caller sets instead of
			// being centred.
			StartPosition = FormStartPosition.Manual;
			int y = _y10;
			Controls.Add(GuiMethods.CreateLabel(newPassword ? "Nieuw wachtwoord" : "Wachtwoord", _x10, y + _y2));
			_textPassword.SetBounds(_x150, y, _x200, _y20);
			Controls.Add(_textPassword);
			y += _y25;
			if (newPassword)
			{
				Controls.Add(GuiMethods.CreateLabel("Herhaal wachtwoord", _x10, y + _y2));
				_textRepeat.SetBounds(_x150, y, _x200, _y20);
				Controls.Add(_textRepeat);
				y += _y25;
			}
			// The OK button is placed below the last field, so its position follows whether the
			// repeat box was added.
			Button ok = GuiMethods.CreateButton("OK", _x150, y + _y5, _x100);
			ok.Click += OnOkClick;
			Button cancel = GuiMethods.CreateButton("Annuleren", _x150 + _x100 + _x10, y + _y5, _x100);
			cancel.DialogResult = DialogResult.Cancel;
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			// The height follows the OK button, so the one-box and two-box layouts both fit
			// without empty space.
			ClientSize = new Size(_x400, ok.Bottom + _y10);
		}

		/// <summary>
		/// Only the first box is returned; for a new password the repeat box has already been
		/// checked equal in OnOkClick.
		/// </summary>
		public string Password => _textPassword.Text;

		private void OnOkClick(object sender, System.EventArgs e)
		{
			// For an existing password nothing is compared, and any text, including an empty one,
			// closes with OK.
			if (_newPassword && _textPassword.Text != _textRepeat.Text)
			{
				MessageBox.Show("De wachtwoorden zijn niet gelijk.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
