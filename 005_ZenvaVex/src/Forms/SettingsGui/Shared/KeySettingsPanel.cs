using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.SettingsGui.Shared
{
	/// <summary>
	/// Settings page made of groups of fields, each bound to one settings key (an office setting,
	/// or a local one for this user and computer). Subclasses lay out their fields in Build; the
	/// controls are made on the first paint and show the stored values; Save stores only what the
	/// user changed.
	/// </summary>
	internal abstract class KeySettingsPanel : NorlaniaScrollablePanel, ISettingPanel
	{
		private sealed class Field
		{
			public string Key, Caption;
			public bool Local;
			public Control Control;
			public Func<string> Read;
			public Action<string> Write;
			public Func<string, string> Check;
			public string Stored;
		}

		/// <summary>Numbers are typed and shown the Dutch way (1.250,50), as the rest of the program does.</summary>
		private static readonly CultureInfo Dutch = new CultureInfo("nl-NL");

		private readonly List<Field> _fields = new List<Field>();
		private NorlaniaControlBox _group;
		private int _groupY, _y;

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			InitializeControls();
		}

		internal void InitializeControls()
		{
			if (_initialized) return;
			_initialized = true;
			Build();
			EndGroup();
			foreach (Field field in _fields)
			{
				field.Write(Configuration.Instance.GetSetting(field.Key));
				field.Stored = field.Read();
			}
		}

		/// <summary>Adds the groups and fields of the page, in screen order.</summary>
		protected abstract void Build();

		protected void Group(string caption)
		{
			EndGroup();
			_group = GuiMethods.CreateGroup(caption, _groupY, this);
			_y = _group.InnerTop;
		}

		protected void Info(string text)
		{
			var label = new Label { Text = text, Left = _group.InnerLeft, Top = _y, Width = _group.InnerWidth, Height = _y20 * 2, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			_group.Controls.Add(label);
			_y += label.Height;
		}

		protected CheckBox Check(string caption, string key, bool defaultValue = false, bool local = false)
		{
			CheckBox box = GuiMethods.CreateCheckBox(caption, _group.InnerLeft, _y);
			Add(new Field
			{
				Key = key, Caption = caption, Local = local, Control = box,
				Read = () => box.Checked ? "1" : "0",
				Write = text => box.Checked = text.Length == 0 ? defaultValue : text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase),
			});
			return box;
		}

		protected FlatTextBox Text(string caption, string key, int width = 0, bool local = false, bool multiLine = false, string defaultValue = "")
		{
			FlatTextBox box = LabelledBox(caption, width, multiLine);
			Add(new Field { Key = key, Caption = caption, Local = local, Control = box, Read = () => box.Text, Write = text => box.Text = text.Length == 0 ? defaultValue : text });
			return box;
		}

		/// <summary>A folder with a button that opens the folder browser.</summary>
		protected FlatTextBox Folder(string caption, string key, bool local = false)
		{
			FlatTextBox box = Text(caption, key, _x300, local);
			Button browse = GuiMethods.CreateButton("...", box.Right + _x5, box.Top, _x25);
			browse.Height = box.Height;
			browse.Click += (sender, e) => GuiMethods.SelectFolder(box, FindForm());
			_group.Controls.Add(browse);
			return box;
		}

		protected FlatTextBox Number(string caption, string key, int defaultValue = 0, bool local = false)
		{
			return Parsed(caption, key, local, defaultValue.ToString(CultureInfo.InvariantCulture),
				text => int.TryParse(text, NumberStyles.Integer, Dutch, out int v) ? v.ToString(CultureInfo.InvariantCulture) : null,
				text => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v.ToString(Dutch) : text);
		}

		protected FlatTextBox Amount(string caption, string key, decimal defaultValue = 0m, bool local = false)
		{
			return Parsed(caption, key, local, defaultValue.ToString(CultureInfo.InvariantCulture),
				text => decimal.TryParse(text, NumberStyles.Number, Dutch, out decimal v) ? v.ToString(CultureInfo.InvariantCulture) : null,
				text => decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal v) ? v.ToString("0.00##", Dutch) : text);
		}

		/// <summary>A pick list; the stored value is the number paired with the chosen text.</summary>
		protected ComboBox Choice(string caption, string key, int defaultValue, params (int Value, string Text)[] options)
		{
			Label label = GuiMethods.CreateLabel(caption, _group.InnerLeft, _y + _y2);
			var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = _group.InnerLeft + LabelWidth, Top = _y, Width = _x300 };
			foreach (var option in options) combo.Items.Add(option.Text);
			_group.Controls.Add(label);
			Add(new Field
			{
				Key = key, Caption = caption, Control = combo,
				Read = () => combo.SelectedIndex < 0 ? string.Empty : options[combo.SelectedIndex].Value.ToString(CultureInfo.InvariantCulture),
				Write = text =>
				{
					int value = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
					combo.SelectedIndex = Array.FindIndex(options, o => o.Value == value);
				},
			});
			return combo;
		}

		/// <summary>The value now in the field of a key (null when not shown yet or not a valid number).</summary>
		protected string ReadText(string key)
		{
			Field field = _fields.Find(f => f.Key == key);
			return field == null ? null : field.Read();
		}

		/// <summary>The control showing a key (null when the page has no field for it or is not shown yet).</summary>
		internal Control FieldControl(string key) => _fields.Find(f => f.Key == key)?.Control;

		/// <summary>Adds a control of the page's own in the current group, on its own line.</summary>
		protected T AddControl<T>(T control) where T : Control
		{
			control.Left = _group.InnerLeft;
			control.Top = _y;
			_group.Controls.Add(control);
			_y = control.Bottom + _y5;
			return control;
		}

		/// <summary>Width of the captions left of text boxes and pick lists.</summary>
		protected virtual int LabelWidth => _x200;

		public virtual void Validate(DataValidation validation)
		{
			if (!_initialized) return;
			foreach (Field field in _fields)
			{
				string value = field.Read();
				if (value == null)
					validation.AddMessage(string.Format("De waarde bij '{0}' is geen geldig getal.", field.Caption), DataValidationEnumeration.Error);
				else if (!field.Local && field.Control is FlatTextBox)
					Configuration.Instance.ValidateOfficeSetting(field.Key, value, validation);
			}
		}

		public virtual void Save()
		{
			if (!_initialized) return;
			foreach (Field field in _fields)
			{
				string value = field.Read();
				if (value == null || value == field.Stored) continue;
				if (field.Local) Configuration.Instance.SetLocalSetting(field.Key, value);
				else Configuration.Instance.SetOfficeSetting(field.Key, value);
				field.Stored = value;
			}
		}

		public UriosControl Panel => this;

		private FlatTextBox Parsed(string caption, string key, bool local, string defaultText, Func<string, string> toStored, Func<string, string> toShown)
		{
			FlatTextBox box = LabelledBox(caption, _x100, false);
			box.TextAlign = HorizontalAlignment.Right;
			Add(new Field
			{
				Key = key, Caption = caption, Local = local, Control = box,
				Read = () => box.Text.Trim().Length == 0 ? defaultText : toStored(box.Text.Trim()),
				Write = text => box.Text = toShown(text.Length == 0 ? defaultText : text),
			});
			return box;
		}

		private FlatTextBox LabelledBox(string caption, int width, bool multiLine)
		{
			Label label = GuiMethods.CreateLabel(caption, _group.InnerLeft, _y + _y2);
			int left = _group.InnerLeft + LabelWidth;
			FlatTextBox box = multiLine
				? GuiMethods.CreateTextBox(left, _y, width > 0 ? width : _x400, _y100)
				: GuiMethods.CreateTextBox(left, _y, width > 0 ? width : _x300);
			if (multiLine) box.Multiline = true;
			_group.Controls.Add(label);
			return box;
		}

		private void Add(Field field)
		{
			_group.Controls.Add(field.Control);
			_fields.Add(field);
			_y = field.Control.Bottom + _y5;
		}

		private void EndGroup()
		{
			if (_group == null) return;
			_group.Height = _y + _y5;
			_groupY = _group.Bottom;
			_group = null;
		}

	}
}
