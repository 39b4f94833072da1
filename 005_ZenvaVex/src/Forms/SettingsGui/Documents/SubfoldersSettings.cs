using ZenvaVex.Forms.SettingsGui.Shared;

namespace ZenvaVex.Forms.SettingsGui.Documents
{
	/// <summary>The subfolders of a case folder where e-mails, invoices and reminders are saved.</summary>
	internal class SubfoldersSettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("Submappen van de dossiermap");
			Info("De submappen worden aangemaakt onder de hoofdmap van elke dossiermap (bijvoorbeeld 'Correspondentie').");
			Text("Hoofdmap in de dossiermap", "SubfolderRootFolder");
			Text("Submap voor e-mails (Outlook Add-In)", "SubfolderEmailFolder");
			Text("Submap voor declaraties", "SubfolderInvoices");
			Text("Submap voor herinneringen", "SubfolderReminders");
		}
	}
}
