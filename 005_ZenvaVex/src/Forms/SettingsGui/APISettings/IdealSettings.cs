using ZenvaVex.Forms.SettingsGui.Shared;

namespace ZenvaVex.Forms.SettingsGui.APISettings
{
	/// <summary>The office's iDEAL contract, used by the pay-online button of invoice and reminder e-mails.</summary>
	internal class IdealSettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("iDEAL-contract van het kantoor");
			Info("Met een iDEAL-contract kunt u in e-mails bij declaraties en herinneringen een knop 'direct online betalen' opnemen.");
			Text("Aanbieder", "IdealProvider", _x200);
			Text("API-sleutel", "IdealApiKey");
		}
	}
}
