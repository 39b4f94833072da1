/*
 * Per-language subject text boxes for one settings key, defaulting to "EmailSubject" and exposed
 * as a settings panel.
 */
namespace ZenvaVex.Forms.SettingsGui.Shared
{
	internal class SubjectSettings : MultiLanguageTextBoxes, ISettingPanel
	{
		public SubjectSettings()
			: this("EmailSubject")
		{
		}

		public SubjectSettings(string configurationKey)
		{
			_configurationItem = new ConfigurationItem(configurationKey);
		}
	}
}
