namespace ZenvaVex.Forms.SettingsGui.Shared
{
	using System.Windows.Forms;
	using Norlania.GUI;

	internal partial class MultiLanguageTab
	{
		/// <summary>
		/// The page of one language (and, with introduction and closing tabs, one kind of sentence):
		/// a caption and an editor of the item's control type for each configuration item that has
		/// a key, top to bottom.
		/// </summary>
		private NorlaniaScrollablePanel CreateTextBoxPanel(int language, EnumSentenceType sentenceType)
		{
			var panel = new NorlaniaScrollablePanel { Width = Width, Height = Height - _y25 };
			panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			int y = _y10;
			for (int i = 0; i < _configurationItems.Length; i++)
			{
				ConfigurationItem item = _configurationItems[i];
				if (string.IsNullOrEmpty(item.Key))
					continue;
				if (sentenceType != EnumSentenceType.Unknown && item.SentenceType != sentenceType)
					continue;
				switch (item.ControlType)
				{
					case EnumControlType.PlainMultiLine:
						y = CreateLabelAndPlainMultiLineTextBox(panel, y, item.Caption, ref _textBoxes[language, i]);
						break;
					case EnumControlType.HtmlMultiLine:
						y = CreateLabelAndHtmlMultiLineTextBox(panel, y, item.Caption, ref _textBoxes[language, i], language,
							item.ShowPayOnlineButton, item.PayOnlineUrl, item.PayableAmountCode);
						break;
					default:
						y = CreateLabelAndSingleLineTextBox(panel, y, item.Caption, ref _textBoxes[language, i]);
						break;
				}
			}
			panel.ResetScrollBarMaximum();
			return panel;
		}
	}
}
