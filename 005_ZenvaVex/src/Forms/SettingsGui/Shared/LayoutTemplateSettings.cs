/*
 * Gives the invoice, specification and reminder pages a shared template group: a state label and
 * buttons to load an own template, return to the standard one or preview an example. Build first
 * adds this group, then calls BuildSettings for the subclass's keyed fields. Loading runs the file
 * dialog, then the subclass's CheckTemplate, and only then AddTemplate under the page's file key.
 * The template is handed over in the click handlers, not in Save, and the state label is refreshed
 * after each change.
 */
using System;
using System.Windows.Forms;
using Norlania.Library.Printing;
using UriosCommon;
using ZenvaVex.Forms.PrintPreviewGui;

namespace ZenvaVex.Forms.SettingsGui.Shared
{
	/// <summary>
	/// Layout page of a printout: the office's own layout template (loaded from a file, checked,
	/// and stored with its images) or the standard one, followed by the page's own settings.
	/// </summary>
	internal abstract class LayoutTemplateSettings : KeySettingsPanel
	{
		/// <summary>
		/// Identifies this page's template in TemplateLayoutSettings, for example
		/// "InvoiceTemplate".
		/// </summary>
		private readonly string _fileKey;
		/// <summary>
		/// The Dutch name of the printout, put into the group caption and the state text.
		/// </summary>
		private readonly string _what;
		/// <summary>
		/// Created in Build, so it stays null until the page is first painted; the button handlers
		/// cannot run before that.
		/// </summary>
		private TemplateLayoutSettings _templates;
		private Label _labelState;

		protected LayoutTemplateSettings(string fileKey, string what)
		{
			_fileKey = fileKey;
			_what = what;
		}

		/// <summary>Asks the user when the file does not look like a template of this kind; false to refuse it.</summary>
		protected abstract bool CheckTemplate(TemplateLayoutSettings templates, string fileName);

		/// <summary>The example printout (ExampleInvoice, ExampleReminder) in the template now in use.</summary>
		protected abstract PrintableDocument CreateExample();

		/// <summary>The page's own settings below the template.</summary>
		protected virtual void BuildSettings() { }

		/// <summary>
		/// Sealed so that the template group always comes first; subclasses add their fields
		/// through BuildSettings.
		/// </summary>
		protected sealed override void Build()
		{
			_templates = new TemplateLayoutSettings();
			Group("Sjabloon " + _what);
			// The label is placed before ShowState runs, because ShowState writes into it.
			_labelState = AddControl(new Label { AutoSize = true });
			// AutoSize without wrapping puts the three buttons on one row, and AddControl moves
			// the next line below the row's full height.
			var buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
			Button load = GuiMethods.CreateButton("Eigen sjabloon laden...", 0, 0, _x200, Properties.Resources.add);
			load.Click += OnLoadClick;
			Button standard = GuiMethods.CreateButton("Standaardsjabloon gebruiken", 0, 0, _x200, Properties.Resources.delete);
			standard.Click += OnStandardClick;
			Button example = GuiMethods.CreateButton("Voorbeeld", 0, 0, _x150, Properties.Resources.page_white_paint);
			// Each click builds a fresh example from CreateExample, so the preview uses whichever
			// template is current at that moment.
			example.Click += (sender, e) => new PrintPreviewForm(CreateExample()) { PreviewOnly = true }.Show();
			buttons.Controls.Add(load);
			buttons.Controls.Add(standard);
			buttons.Controls.Add(example);
			AddControl(buttons);
			ShowState();
			// The first Group call in BuildSettings closes the template group, setting its height,
			// and places the next group below it.
			BuildSettings();
		}

		private void ShowState()
		{
			_labelState.Text = _templates.CheckTemplateExist(_fileKey)
				? "Voor de " + _what + " wordt het eigen sjabloon van het kantoor gebruikt."
				: "Voor de " + _what + " wordt het standaardsjabloon gebruikt.";
		}

		private void OnLoadClick(object sender, EventArgs e)
		{
			var (chosen, fileName) = Tools.GetFileNameFromFileDialog(this, "Sjabloon (*.xml;*.xaml)|*.xml;*.xaml|Alle bestanden (*.*)|*.*", new OpenFileDialog());
			// Nothing is stored when the dialog is cancelled or when CheckTemplate returns false.
			if (!chosen || !CheckTemplate(_templates, fileName)) return;
			_templates.AddTemplate(_fileKey, fileName);
			ShowState();
		}

		private void OnStandardClick(object sender, EventArgs e)
		{
			// Without an own template the button does nothing and asks nothing.
			if (!_templates.CheckTemplateExist(_fileKey)) return;
			if (MessageBox.Show("Wilt u het eigen sjabloon verwijderen en het standaardsjabloon gebruiken?", "Standaardsjabloon",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			_templates.DeleteTemplate(_fileKey);
			ShowState();
		}
	}
}

namespace ZenvaVex.Forms.SettingsGui.Invoices
{
	using Norlania.Library.Printing;
	using ZenvaVex.Commands;
	using ZenvaVex.Forms.SettingsGui.LayoutSettings;
	using ZenvaVex.Forms.SettingsGui.Shared;

	/// <summary>Layout of the invoice: its template and what it shows.</summary>
	internal class InvoiceLayoutSettings : LayoutTemplateSettings
	{
		/// <summary>
		/// "declaratie" gives the caption "Sjabloon declaratie" and the state text "Voor de
		/// declaratie …".
		/// </summary>
		public InvoiceLayoutSettings() : base("InvoiceTemplate", "declaratie") { }

		protected override bool CheckTemplate(TemplateLayoutSettings templates, string fileName) => templates.CheckInvoiceTemplate(fileName);

		protected override PrintableDocument CreateExample() => InvoiceCommands.GeneratePrintableInvoice(new ExampleInvoice());

		protected override void BuildSettings()
		{
			Group("Declaratie");
			Number("Betalingstermijn (dagen)", "InvoicePayWithinDays", 14);
			Check("nog niet betaalde declaraties op de declaratie vermelden", "InvoiceShowNonPaid");
		}
	}

	/// <summary>Layout of the specification sent with an invoice.</summary>
	internal class SpecificationLayoutSettings : LayoutTemplateSettings
	{
		public SpecificationLayoutSettings() : base("SpecificationTemplate", "specificatie") { }

		protected override bool CheckTemplate(TemplateLayoutSettings templates, string fileName) => templates.CheckSpecificationTemplate(fileName);

		protected override PrintableDocument CreateExample() => InvoiceCommands.GeneratePrintableSpecification(new ExampleInvoice());

		protected override void BuildSettings()
		{
			Group("Specificatie");
			Check("verschotten specificeren", "InvoiceDisbursementSpecification");
		}
	}
}

namespace ZenvaVex.Forms.SettingsGui.Reminders
{
	using Norlania.Library.Printing;
	using ZenvaVex.Commands;
	using ZenvaVex.Forms.SettingsGui.LayoutSettings;
	using ZenvaVex.Forms.SettingsGui.Shared;

	/// <summary>Layout of the reminder: its template.</summary>
	internal class ReminderLayoutSettings : LayoutTemplateSettings
	{
		/// <summary>
		/// No BuildSettings override, so this page holds only the template group.
		/// </summary>
		public ReminderLayoutSettings() : base("ReminderTemplate", "herinnering") { }

		protected override bool CheckTemplate(TemplateLayoutSettings templates, string fileName) => templates.CheckReminderTemplate(fileName);

		protected override PrintableDocument CreateExample() => ReminderCommands.GeneratePrintableReminder(new ExampleReminder());
	}
}
