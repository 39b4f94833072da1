using ZenvaVex.Forms.SettingsGui.Shared;

namespace ZenvaVex.Forms.SettingsGui.Agenda
{
	/// <summary>Agenda: what happens after an agenda item is done, and the planning limit per day.</summary>
	internal class AgendaSettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("Na het afronden van een agenda-item");
			Check("vragen om een tijdregel in te voeren", "AgendaEnterNewTimeLine", true);
			Check("automatisch een vervolgtaak voorstellen", "AgendaAutoFollowUpTask");
			Group("Planning");
			Number("Maximaal geplande tijd per dag (minuten, 0 = geen maximum)", "AgendaMaxPlannedTime");
		}

		protected override int LabelWidth => _x300 + _x50;
	}

	/// <summary>What the Urios Vandaag overview (cockpit) shows on this computer.</summary>
	internal class TodaySettings : KeySettingsPanel
	{
		protected override void Build()
		{
			Group("Urios Vandaag");
			Check("openstaande declaraties en herinneringen tonen", "TodayShowOpenInvoices", true, local: true);
			Check("saldo per afzender tonen", "TodayShowBalance", true, local: true);
		}
	}
}
