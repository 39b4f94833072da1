/*
 * Settings control with one labelled text box per language for a single configuration key, stored
 * as the key plus the language's RFC 4646 tag. The constructor sizes the control for the expected
 * number of rows. The first paint creates the boxes, loads their current values and marks each
 * language it handled. Save and Validate then walk the same per-language array, skipping unmarked
 * languages and missing boxes. A subclass must set _configurationItem before the first paint,
 * because creating and loading the boxes reads its key.
 */
namespace ZenvaVex.Forms.SettingsGui.Shared
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using Norlania.BusinessLogic;
	using Norlania.GUI;
	using Norlania.Library.DataTypes;
	using UriosCommon.BusinessLayer;

	internal class MultiLanguageTextBoxes : UriosControl
	{
		protected ConfigurationItem _configurationItem;
		private bool[] _languageInUse;

		private System.Windows.Forms.Control[] _textBoxes;

		/// <summary>
		/// Constructor
		/// </summary>
		public MultiLanguageTextBoxes()
		{
			// Height allows one _y25 row per language that will get a box: only Dutch without the
			// languages module, otherwise every language except DontCare.
			int nrOfLanguages = 0;
			if (!Configuration.Instance.ModuleLanguages)
				nrOfLanguages++;
			else
				foreach (Language language in System.Enum.GetValues(typeof(Language)).Cast<Language>().Distinct())
					if (language != Language.DontCare)
						nrOfLanguages++;

			Height = nrOfLanguages * _y25;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			InitializeControls();
		}

		private void InitializeControls()
		{
			if (_initialized)
				return;

			InitializeTextBoxArrays();

			_initialized = true;
		}

		private void InitializeTextBoxArrays()
		{
			var maxValue = 0;
			// The array is indexed by each language's integer value, so its length is the largest
			// value plus one.
			foreach (Language language in System.Enum.GetValues(typeof(Language)))
				if ((int)language > maxValue)
					maxValue = (int)language;

			var arrayLength = maxValue + 1; // because index 0 is also used!
			_textBoxes = new System.Windows.Forms.Control[arrayLength];

			_languageInUse = new bool[arrayLength];
			for (int i = 0; i < _languageInUse.Length; i++)
				_languageInUse[i] = false;

			CreateLanguageTextBoxes();
		}

		private void CreateLanguageTextBoxes()
		{
			int y = 0;

			// maybe we have to use only the dutch language
			if (!Configuration.Instance.ModuleLanguages)
			{
				// The slot is passed by ref, so CreateLabelAndTextBox stores the new box directly
				// in _textBoxes.
				CreateLabelAndTextBox(Language.DutchNetherlands, y, ref _textBoxes[(int)Language.DutchNetherlands]);
				y += _y25;
			}
			else
			{
				foreach (Language language in System.Enum.GetValues(typeof(Language)).Cast<Language>().Distinct())
				{
					if (language != Language.DontCare)
					{
						CreateLabelAndTextBox(language, y, ref _textBoxes[(int)language]);
						// y advances even for a language that got no box, so the final Height
						// matches the constructor's estimate.
						y += _y25;
					}
				}
			}
			Height = y;
		}

		private void CreateLabelAndTextBox(Language language, int y, ref System.Windows.Forms.Control textBox)
		{
			var languageAttribute = Norlania.Library.DataTypes.LanguageTools.Instance.GetLanguageAttribute(language);
			if (languageAttribute == null)
				return;
			int index = (int)language;

			// With no key, no label or box is created, yet the language is still marked in use.
			// Save and Validate then pass over it through their null checks.
			if ((_configurationItem.Key != null) && (_configurationItem.Key.Length > 0))
			{
				Label label = GuiMethods.CreateLabel(languageAttribute.DutchName, 0, y);
				textBox =  new FlatTextBox();
				textBox.Top = y;
				textBox.Left = DpiAwareX(120);
				textBox.Width = ClientSize.Width - textBox.Left;
				textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

				Controls.Add(label);
				Controls.Add(textBox);
			}
			ReadConfiguration(index, languageAttribute.RFC4646);
			_languageInUse[index] = true;
		}

		private void ReadConfiguration(int language, string rfc4646)
		{
			if ((_configurationItem.Key != null) && (_configurationItem.Key.Length > 0))
			{
				var defaultValue = string.Empty;
				// A missing default leaves defaultValue null, because TryGetValue sets its out
				// argument to default on failure.
				if (_configurationItem.DefaultValue != null)
					_configurationItem.DefaultValue.TryGetValue((Language)language, out defaultValue);
				_textBoxes[language].Text = Configuration.Instance.GetSettingAsString(_configurationItem.Key + rfc4646, defaultValue);
			}
		}

		public void Save()
		{
			if (!_initialized)
				return;

			for (int i = 0; i < _textBoxes.GetLength(0); i++)
			{
				if (_languageInUse[i])
				{
					var language = Norlania.Library.DataTypes.LanguageTools.Instance.GetRFC4646((Language)i);
					if (_textBoxes[i] != null)
						Configuration.Instance.SetOfficeSetting(_configurationItem.Key + language, _textBoxes[i].Text);
				}
			}
		}

		public string ConfigurationKey => _configurationItem.Key;

		public UriosControl Panel => this;

		public void Validate(DataValidation validation)
		{
			if (!_initialized)
				return;

			for (int i = 0; i < _textBoxes.GetLength(0); i++)
			{
				if (_languageInUse[i])
				{
					// Each language's text is validated under the same key that Save writes it to.
					var language = Norlania.Library.DataTypes.LanguageTools.Instance.GetRFC4646((Language)i);
					if (_textBoxes[i] != null)
						UriosCommon.BusinessLayer.Configuration.Instance.ValidateOfficeSetting(_configurationItem.Key + language, _textBoxes[i].Text, validation);
				}
			}
		}

		/// <summary>
		/// A reference type, unlike the struct of the same name in MultiLanguageTab. A new instance
		/// always starts with an empty DefaultValue dictionary.
		/// </summary>
		public class ConfigurationItem
		{
			// ReSharper disable once InconsistentNaming
			public string Key;
			// ReSharper disable once InconsistentNaming
			public IDictionary<Language, string> DefaultValue;

			public ConfigurationItem(string key)
			{
				Key = key;
				DefaultValue = new Dictionary<Language, string>();
			}
		}
	}
}
