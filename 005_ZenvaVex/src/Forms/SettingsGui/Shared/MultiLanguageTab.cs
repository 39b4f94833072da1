/*
 * Builds a tabbed settings editor with one tab per language, each holding controls for the entries
 * in _configurationItems. Values are read and written as configuration settings keyed by the item
 * key plus a language tag. A subclass fills _configurationItems in its constructor. The first
 * paint then sizes the per-language storage, builds the tab strip, and for each tab creates the
 * controls and loads their current values. Controls are plain text boxes or spell-checked HTML
 * editors, and an option splits each language into introduction and closing sub-tabs.
 */
namespace ZenvaVex.Forms.SettingsGui.Shared
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using Norlania.BusinessLogic;
	using Norlania.GUI;
	using Norlania.Library.DataTypes;
	using SpiceLogic.HtmlEditorControl.Domain.DesignTime;
	using SpiceLogic.WinHTMLEditor.WinForm;
	using UriosCommon.BusinessLayer;

	internal partial class MultiLanguageTab : UriosControl, ISettingPanel
	{
		private const string _dictPath = @"Resources\SpellCheckerNHunspell\";

		private NorlaniaTab _tab;
		protected ConfigurationItem[] _configurationItems;
		protected bool _useIntroductionAndClosingTab = false;
		/// <summary>
		/// One flag per language integer value; only languages that received a tab are set to true,
		/// and Save writes back only those.
		/// </summary>
		private bool[] _languageInUse;
		/// <summary>
		/// Rows are language integer values and columns follow the order of _configurationItems.
		/// Slots stay null where no control was stored.
		/// </summary>
		private Control[,] _textBoxes;
		private int _multiLineControlHeight = 75;
		private readonly Dictionary<int, DictionaryFileInfo> _dictionaries = new Dictionary<int, DictionaryFileInfo>();

		/// <summary>
		/// Constructor
		/// </summary>
		public MultiLanguageTab()
		{
			// The default height is scaled for DPI once, here. Values set later through
			// MultiLineControlHeight are stored as given.
			_multiLineControlHeight = DpiAwareY(_multiLineControlHeight);
		}

		public UriosControl Panel => this;

		public void Validate(DataValidation validation)
		{
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			// Initialization runs from OnPaint, so the controls appear on first paint. The guards
			// in InitializeControls make every later paint do nothing.
			InitializeControls();
		}

		private void InitializeControls()
		{
			if (_initialized)
				return;
			// Without configuration items there is nothing to build, and _initialized stays false,
			// so a later paint tries again.
			if (_configurationItems == null)
				return;
			InitializeTextBoxArrays();

			_tab = new NorlaniaTab();
			_tab.Height = Height;
			_tab.TabWidth = _x100;
			_tab.Width = Width;
			_tab.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(_tab);

			_initialized = true;
			InitializeTabs();
		}

		private void InitializeTextBoxArrays()
		{
			// Distinct drops enum members that share an underlying value, so each language is
			// handled once. This also keeps _dictionaries.Add from hitting a duplicate key.
			Array values = System.Enum.GetValues(typeof(Language)).Cast<Language>().Distinct().ToArray();
			// The length is the largest language value plus one. The extra 0 keeps Max from
			// running on an empty sequence. For example, values 0, 1 and 3 give a length of 4.
			var arrayLength = values.Cast<Language>()
				.Select(language => (int) language)
				.Concat(new[] {0})
				.Max() + 1; // because index 0 is also used!
			_textBoxes = new Control[arrayLength, _configurationItems.Length];

			_languageInUse = new bool[arrayLength];
			for (int i = 0; i < _languageInUse.Length; i++)
				_languageInUse[i] = false;

			foreach (Language language in values)
			{
				_dictionaries.Add((int)language, CreateDictionaryFile(language));
			}
		}

		private DictionaryFileInfo CreateDictionaryFile(Language language)
		{
			var culture = LanguageTools.Instance.GetCulture(language);
			var fileName = culture.Name;
			// For a culture named nl-NL this gives Resources\SpellCheckerNHunspell\nl-NL.aff,
			// nl-NL.dic and Custom_nl-NL.dic, all as relative paths.
			return new DictionaryFileInfo(_dictPath + fileName + ".aff", _dictPath + fileName + ".dic", @"Resources\SpellCheckerNHunspell\Custom_" + fileName + ".dic");
		}

		private void InitializeTabs()
		{
			_tab.Clear();
			// Without the languages module only a DutchNetherlands tab is built. Otherwise every
			// language except DontCare gets one, in enum order.
			if (!Configuration.Instance.ModuleLanguages)
			{
				CreateAndAddLanguageTab(Language.DutchNetherlands);
				return;
			}
			foreach (Language language in System.Enum.GetValues(typeof(Language)).Cast<Language>().Distinct())
				if (language != Language.DontCare)
					CreateAndAddLanguageTab(language);
		}

		private void CreateAndAddLanguageTab(Language language)
		{
			var languageAttribute = Norlania.Library.DataTypes.LanguageTools.Instance.GetLanguageAttribute(language);
			// A language without an attribute gets no tab and stays unmarked in _languageInUse, so
			// Save skips it.
			if (languageAttribute == null)
				return;

			if (_useIntroductionAndClosingTab)
			{
				// add a sub tabctrl containing two textboxes
				var subTab = new NorlaniaTab();
				subTab.Height = Height;
				subTab.TabWidth = _x150;
				subTab.Width = Width;
				subTab.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				subTab.Clear();
				subTab.AddTab(new TabItem("Inleidend", CreateTextBoxPanel((int)language, EnumSentenceType.Introduction)));
				subTab.AddTab(new TabItem("Afsluitend en voettekst", CreateTextBoxPanel((int)language, EnumSentenceType.Closing)));

				_tab.AddTab(new TabItem(languageAttribute.DutchName, subTab));
			}
			else
			{
				_tab.AddTab(new TabItem(languageAttribute.DutchName, CreateTextBoxPanel((int)language, EnumSentenceType.Unknown)));
			}
			// ReadConfiguration reads the _textBoxes row for this language, so it runs only after
			// that language's panels are created.
			ReadConfiguration((int)language, languageAttribute.RFC4646);
			_languageInUse[(int)language] = true;
		}

		private int CreateLabelAndSingleLineTextBox(NorlaniaScrollablePanel panel, int top, string text, ref Control textBox)
		{
			Label label = GuiMethods.CreateLabel(text, DpiAwareX(15), top);
			panel.AddControl(label);

			textBox = new FlatTextBox();
			textBox.Top = top;
			textBox.Left = DpiAwareX(230);
			textBox.Width = panel.ClientSize.Width - textBox.Left;
			textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			panel.AddControl(textBox);

			return textBox.Bottom + _x10;
		}

		private int CreateLabelAndPlainMultiLineTextBox(NorlaniaScrollablePanel panel, int top, string text, ref Control textBox)
		{
			var y = top;
			Label label = GuiMethods.CreateLabel(text, DpiAwareX(15), y);
			panel.AddControl(label);
			y = label.Bottom + _y5;

			textBox = CreatePlainMultiLineTextBox(y);
			textBox.Width = panel.ClientSize.Width - textBox.Left;
			textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			panel.AddControl(textBox);

			y = textBox.Bottom + _y10;

			return y;
		}

		private int CreateLabelAndHtmlMultiLineTextBox(NorlaniaScrollablePanel panel, int top, string text, ref Control textBox, int language, bool showPayOnlineButton, string payOnlineUrl, string codeButtonIDeal)
		{
			var y = top;

			Label label = GuiMethods.CreateLabel(text, DpiAwareX(15), y);
			panel.AddControl(label);
			y = label.Bottom + DpiAwareY(5);

			textBox = CreateHtmlMultiLineTextBox(y, language, showPayOnlineButton, payOnlineUrl, codeButtonIDeal);
			textBox.Width = panel.ClientSize.Width - textBox.Left;
			textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			panel.AddControl(textBox);

			y = textBox.Bottom + DpiAwareY(10);

			return y;
		}

		private FlatTextBox CreatePlainMultiLineTextBox(int top)
		{
			var htmlEditor = new FlatTextBox();
			htmlEditor.Top = top;
			htmlEditor.Left = DpiAwareX(15);
			htmlEditor.Height = _multiLineControlHeight;
			htmlEditor.MultiLine = true;
			htmlEditor.ScrollBars = ScrollBars.Vertical;
			return htmlEditor;
		}

		private WinFormHtmlEditorCustom CreateHtmlMultiLineTextBox(int top, int language, bool showPayOnlineButton, string payOnlineUrl, string codeButtonIDeal)
		{
			var htmlEditor = new WinFormHtmlEditorCustom();
			htmlEditor.Top = top;
			htmlEditor.Left = DpiAwareX(15);
			htmlEditor.Height = _multiLineControlHeight;
			// The spell checker is configured only when a dictionary was registered for this
			// language value. Otherwise the editor keeps its default options.
			if (_dictionaries.TryGetValue(language, out DictionaryFileInfo culture))
			{
				htmlEditor.SpellCheckOptions.SpellChecker = SpiceLogic.HtmlEditorControl.Domain.BOs.Entities.SpellCheck.SpellCheckerEngineTypes.VisualStudioSpellChecker;
				htmlEditor.SpellCheckOptions.DictionaryFile = culture;
			}
			// The pay-online URL and amount code are passed to the editor only when the button is
			// shown.
			if (showPayOnlineButton)
			{
				htmlEditor.ShowPayOnlineButton();
				htmlEditor.SetPayOnlineUrl(payOnlineUrl);
				htmlEditor.SetPayableAmountCode(codeButtonIDeal);
			}
			return htmlEditor;
		}

		private void ReadConfiguration(int language, string rfc4646)
		{
			for (int i = 0; i < _configurationItems.Length; i++)
			{
				if ((_configurationItems[i].Key != null) && (_configurationItems[i].Key.Length > 0))
				{
					var defaultValue = string.Empty;
					// If the language has no default, TryGetValue sets defaultValue to null, and
					// that null goes to GetSettingAsString as the default.
					if (_configurationItems[i].DefaultValue != null)
						_configurationItems[i].DefaultValue.TryGetValue((Language)language, out defaultValue);

					if (_textBoxes[language, i] is WinFormHtmlEditor textBoxHTML)
					{
						// The setting key is the item key with the RFC 4646 tag appended. For
						// example, key K and tag nl-NL give Knl-NL.
						var content = Configuration.Instance.GetSettingAsString(_configurationItems[i].Key + rfc4646, defaultValue);
						// An empty setting leaves the editor's current body as it is instead of
						// clearing it.
						if(!string.IsNullOrEmpty(content))
							textBoxHTML.BodyHtml = content;
					}
					else
					{
						_textBoxes[language, i].Text = Configuration.Instance.GetSettingAsString(_configurationItems[i].Key + rfc4646, defaultValue);
					}
				}
			}
		}

		public void Save()
		{
			if (!_initialized)
				return;

			// Only rows marked in _languageInUse are written, and each key is the item key plus
			// the tag from GetRFC4646 for that row.
			for (int i = 0; i < _textBoxes.GetLength(0); i++)
			{
				if (_languageInUse[i])
				{
					var language = Norlania.Library.DataTypes.LanguageTools.Instance.GetRFC4646((Language)i);
					for (int j = 0; j < _textBoxes.GetLength(1); j++)
						if (_textBoxes[i, j] != null)
						{
							var text = string.Empty;
							if (_textBoxes[i, j] is WinFormHtmlEditor textBoxHTML)
							{
								// An empty HTML body is saved as an empty string. Otherwise local
								// images are first embedded as Base64, so the stored HTML carries
								// them itself.
								if (!string.IsNullOrEmpty(textBoxHTML.BodyHtml))
								{
									textBoxHTML.Content.EmbedLocalImagesAsBase64();
									text = textBoxHTML.Content.GetBodyHtml(true);
								}
							}
							else
							{
								text = _textBoxes[i, j].Text;
							}

							var configurationItem = _configurationItems[j];
							Configuration.Instance.SetOfficeSetting(configurationItem.Key + language, text);
						}
				}
			}
		}

		/// <summary>
		/// Setting this stores the value unscaled and affects only controls created afterwards.
		/// SetMultiLineHeight resizes controls that already exist.
		/// </summary>
		public int MultiLineControlHeight
		{
			get { return _multiLineControlHeight; }
			set { _multiLineControlHeight = value; }
		}

		public string[] ConfigurationKeys
		{
			get
			{
				var result = new string[_configurationItems.Length];
				for (int i = 0; i < _configurationItems.Length; i++)
					result[i] = _configurationItems[i].Key;
				return result;
			}
		}

		public void SetMultiLineHeight(int height)
		{
			if (_textBoxes != null)
			{
				for (int i = 0; i < _textBoxes.GetLength(0); i++)
					for (int j = 0; j < _textBoxes.GetLength(1); j++)
						if (_textBoxes[i, j] is FlatTextBox)
						{
							FlatTextBox control = (FlatTextBox)_textBoxes[i, j];
							// Single-line FlatTextBoxes keep their height; only multi-line ones
							// and HTML editors take the new height.
							if (control.MultiLine == true)
								control.Height = height;
						}
						else if (_textBoxes[i, j] is WinFormHtmlEditor)
						{
							((WinFormHtmlEditor)_textBoxes[i, j]).Height = height;
						}
				// After resizing, each tab panel's scroll range is reset so the changed content
				// height can still be scrolled.
				for (int i = 0; i < _tab.TabCount; i++)
					((NorlaniaScrollablePanel)_tab.GetPanel(i)).ResetScrollBarMaximum();
			}
		}

		/// <summary>
		/// Describes one setting shown on every language tab. The array holds these by value, so
		/// changes must be made through the array element.
		/// </summary>
		public struct ConfigurationItem
		{
			// ReSharper disable once InconsistentNaming
			public string Key;
			// ReSharper disable once InconsistentNaming
			public string Caption;
			// ReSharper disable once InconsistentNaming
			public IDictionary<Language, string> DefaultValue;
			// ReSharper disable once InconsistentNaming
			public EnumControlType ControlType;
			// ReSharper disable once InconsistentNaming
			public bool ShowPayOnlineButton;
			// ReSharper disable once InconsistentNaming
			public EnumSentenceType SentenceType;
			// ReSharper disable once InconsistentNaming
			public string PayOnlineUrl;
			// ReSharper disable once InconsistentNaming
			public string PayableAmountCode;

			/// <summary>
			/// Shorthand for a single-line item with no pay-online button, sentence type Unknown,
			/// and an empty URL and amount code.
			/// </summary>
			public ConfigurationItem(string key, string caption)
				: this(key, caption, EnumControlType.SingleLine, false, EnumSentenceType.Unknown, "", "")
			{
			}
			public ConfigurationItem(string key, string caption, EnumControlType ctrlType, bool showPayOnlineButton, EnumSentenceType sentenceType, string payOnlineUrl, string codeButtonIDeal)
			{
				Key = key;
				Caption = caption;
				ControlType = ctrlType;
				DefaultValue = new Dictionary<Language, string>();
				ShowPayOnlineButton = showPayOnlineButton;
				SentenceType = sentenceType;
				PayOnlineUrl = payOnlineUrl;
				PayableAmountCode = codeButtonIDeal;
			}
		}
		public enum EnumControlType
		{
			SingleLine,
			PlainMultiLine,
			HtmlMultiLine
		}
		public enum EnumSentenceType
		{
			Unknown,
			Introduction,
			Closing
		}
	}
}
