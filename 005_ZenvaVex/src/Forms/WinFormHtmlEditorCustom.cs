/*
 * Customises the SpiceLogic WinForms HTML editor. It hides several toolbar items, gives Dutch
 * tooltips to the rest, uses NHunspell spell checking with Dutch dictionary files, and adds a
 * hidden "iDEAL knop" button to Toolbar2. Callers show or hide that button and set the pay-online
 * URL code and payable amount code. A click inserts an HTML pay button whose link and amount are
 * those codes wrapped in [% %], with the currency symbol taken from Configuration when the editor
 * is constructed. The codes are read only at click time; one not yet set inserts as [%%].
 */
using System;
using System.Windows.Forms;
using SpiceLogic.HtmlEditorControl.Domain.BOs.Entities.SpellCheck;
using SpiceLogic.HtmlEditorControl.Domain.DesignTime;
using SpiceLogic.WinHTMLEditor.WinForm;
using UriosCommon.BusinessLayer;
using UriosCommon.Modules.IdealContracts;

namespace ZenvaVex.Forms
{
	public class WinFormHtmlEditorCustom : WinFormHtmlEditor
	{
		/// <summary>
		/// Relative folder; the dictionary file names below are appended to it.
		/// </summary>
		private const string _dictPath = @"Resources\SpellCheckerNHunspell\";

		/// <summary>
		/// Read once in the constructor; later configuration changes do not reach an existing
		/// editor.
		/// </summary>
		private readonly string _currencySymbol;

		private string _payOnlineUrl;

		private string _codePayableAmount;

		private ToolStripButton _idealButton;

		public WinFormHtmlEditorCustom()
		{
			_currencySymbol = Configuration.Instance.CurrencySymbol;

			// Hides file, video, print, search, rule, script and body-style items; the remaining
			// items get Dutch tooltips.
			ToolbarItemOverrider.ToolbarItems.New.Visible = false;
			ToolbarItemOverrider.ToolbarItems.Open.Visible = false;
			ToolbarItemOverrider.ToolbarItems.Save.Visible = false;
			ToolbarItemOverrider.ToolbarItems.YouTubeVideo.Visible = false;
			ToolbarItemOverrider.ToolbarItems.Separators.Separator1.Visible = false;
			ToolbarItemOverrider.ToolbarItems.Cut.ToolTipText = "Knippen";
			ToolbarItemOverrider.ToolbarItems.Copy.ToolTipText = "Kopiëren";
			ToolbarItemOverrider.ToolbarItems.Paste.ToolTipText = "Plakken";
			ToolbarItemOverrider.ToolbarItems.PasteFromMSWord.ToolTipText = "Plakken vanuit Microsoft Word";
			ToolbarItemOverrider.ToolbarItems.Bold.ToolTipText = "Vet (Ctrl B)";
			ToolbarItemOverrider.ToolbarItems.Italic.ToolTipText = "Cursief (Ctrl I)";
			ToolbarItemOverrider.ToolbarItems.Underline.ToolTipText = "Onderstrepen (Ctrl U)";
			ToolbarItemOverrider.ToolbarItems.FormatReset.ToolTipText = "Opmaak wissen";
			ToolbarItemOverrider.ToolbarItems.Undo.ToolTipText = "Ongedaan maken (Ctrl Z)";
			ToolbarItemOverrider.ToolbarItems.Redo.ToolTipText = "Ongedaan gemaakte actie ongedaan maken (Ctrl Y)";
			ToolbarItemOverrider.ToolbarItems.Print.Visible = false;
			ToolbarItemOverrider.ToolbarItems.Search.Visible = false;
			ToolbarItemOverrider.ToolbarItems.SpellCheck.ToolTipText = "Spellingscontrole";
			ToolbarItemOverrider.ToolbarItems.HighlightColor.ToolTipText = "Zet achtergrondkleur";
			ToolbarItemOverrider.ToolbarItems.FontColor.ToolTipText = "Zet tekstkleur";
			ToolbarItemOverrider.ToolbarItems.Hyperlink.ToolTipText = "Link";
			ToolbarItemOverrider.ToolbarItems.Image.ToolTipText = "Afbeelding invoegen";
			ToolbarItemOverrider.ToolbarItems.YouTubeVideo.Visible = false;
			ToolbarItemOverrider.ToolbarItems.Table.ToolTipText = "Tabel invoegen";
			ToolbarItemOverrider.ToolbarItems.Symbol.ToolTipText = "Symbool invoegen";
			ToolbarItemOverrider.ToolbarItems.HorizontalRule.Visible = false;
			ToolbarItemOverrider.ToolbarItems.OrderedList.ToolTipText = "Genummerde lijst";
			ToolbarItemOverrider.ToolbarItems.UnOrderedList.ToolTipText = "Opsomming";
			ToolbarItemOverrider.ToolbarItems.AlignLeft.ToolTipText = "Tekst links uitlijnen";
			ToolbarItemOverrider.ToolbarItems.AlignCenter.ToolTipText = "Tekst centreren";
			ToolbarItemOverrider.ToolbarItems.AlignRight.ToolTipText = "Tekst rechts uitlijnen";
			ToolbarItemOverrider.ToolbarItems.Indent.ToolTipText = "Inspringen";
			ToolbarItemOverrider.ToolbarItems.Outdent.ToolTipText = "Inspringing verkleinen";
			ToolbarItemOverrider.ToolbarItems.StrikeThrough.Visible = false;
			ToolbarItemOverrider.ToolbarItems.Subscript.Visible = false;
			ToolbarItemOverrider.ToolbarItems.SuperScript.Visible = false;
			ToolbarItemOverrider.ToolbarItems.BodyStyle.Visible = false;
			ToolbarItemOverrider.ToolbarItems.HtmlPreview.ToolTipText = "Voorbeeld weergave";
			ToolbarItemOverrider.ToolbarItems.WYSIWYGDesign.ToolTipText = "Bewerken";
			ToolbarItemOverrider.ToolbarItems.HTMLSourceEdit.ToolTipText = "Code";

			// Uses the nl-NL affix and dictionary files plus a custom nl-NL word list from the
			// same folder.
			SpellCheckOptions.SpellChecker = SpellCheckerEngineTypes.NHunspell;
			SpellCheckOptions.DictionaryFile =
					new DictionaryFileInfo(_dictPath + @"nl-NL.aff", _dictPath + @"nl-NL.dic", _dictPath + @"Custom_nl-NL.dic");

			_idealButton = new ToolStripButton("iDEAL knop");
			_idealButton.Click += IdealButtonClick;
			// Stays hidden until ShowPayOnlineButton is called.
			_idealButton.Visible = false;
			Toolbar2.Items.Add(_idealButton);
		}

		private void IdealButtonClick(object sender, EventArgs e)
		{
			// Insertion is blocked only when one contract covers the whole office and the contract
			// looked up for Guid.Empty is NoIdealContract. The user is told where to set it, and
			// nothing is inserted.
			if (IdealContract.OneContractForEntireOffice() && IdealContract.GetContract(Guid.Empty) is NoIdealContract)
			{
				MessageBox.Show(
						"U heeft op dit moment geen iDEAL-contract ingesteld. Ga naar instellingenscherm Koppelingen > iDEAL om uw iDEAL-contract in te stellen.",
						"Geen iDEAL-contract");
				return;
			}

			// The codes are wrapped in literal [% and %]; with the URL code X, the link is
			// "[%X%]". The currency symbol precedes the amount code.
			Content.InsertHtml(
					$"<p><table id='payment-button' border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><tr><td bgcolor=\"#65a9d7\" align=\"center\" style=\" border: 1px solid #96d1f8;  padding: 9px 18px;  font-size: 15px;  font-family: Helvetica, Arial, Sans-Serif;  \"><a href=\"[%{_payOnlineUrl}%]\" style=\" color: white;  text-decoration: none;  \"><strong>Betaal {_currencySymbol} [%{_codePayableAmount}%] direct online</strong></a></td></tr></table></p>",
					false);
		}

		public void ShowPayOnlineButton()
		{
			_idealButton.Visible = true;
		}

		public void HidePayOnlineButton()
		{
			_idealButton.Visible = false;
		}

		/// <summary>
		/// Only stored; it takes effect at the next button click.
		/// </summary>
		public void SetPayOnlineUrl(string payOnlineUrl)
		{
			_payOnlineUrl = payOnlineUrl;
		}

		/// <summary>
		/// Only stored; it becomes the amount code in the next inserted button.
		/// </summary>
		public void SetPayableAmountCode(string code)
		{
			_codePayableAmount = code;
		}
	}
}
