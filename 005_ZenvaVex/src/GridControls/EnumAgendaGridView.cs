/*
 * Agenda grid view choices: an extended view with recent personal items, this week's items, or
 * this case's items, numbered 0 to 2 with Dutch captions.
 */
namespace ZenvaVex.GridControls
{
    using Norlania.Library;

    public enum EnumAgendaGridView
    {
        [DataItemOption(Caption = "Uitgebreid en recente personele agendapunten")]
        ShowFullAgendaView = 0,

        [DataItemOption(Caption = "Agendapunten van deze week")]
        ShowWeekAgendaView = 1,

        [DataItemOption(Caption = "Agendapunten van deze zaak")]
        ShowCaseAgendaView = 2
    }
}
