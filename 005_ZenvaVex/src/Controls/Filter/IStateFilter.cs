/*
 * Filter controls that raise FilterChanged and can report and restore their state as a string. The
 * file also lists the relative date ranges a filter can offer, each with a Dutch display caption.
 */
using Norlania.Library;

namespace ZenvaVex.Controls.Filter
{
    internal interface IStateFilter
    {
        event System.EventHandler FilterChanged;

        string GetFilterState();
        void SetFilterState(string argument);
    }

    internal enum RelativeDateSelections
    {
        /// <summary>
        /// Only Default sets an Order, which places it at 0.
        /// </summary>
        [DataItemOption(Caption = "Standaard", Order = 0)]
        Default,

        [DataItemOption(Caption = "Dit jaar")]
        ThisYear,

        [DataItemOption(Caption = "Vorig jaar")]
        LastYear,

        [DataItemOption(Caption = "Deze maand")]
        ThisMonth,

        [DataItemOption(Caption = "Vorige maand")]
        LastMonth,

        [DataItemOption(Caption = "Deze week")]
        ThisWeek,

        [DataItemOption(Caption = "Vorige week")]
        LastWeek,

        [DataItemOption(Caption = "Vandaag")]
        Today,

        [DataItemOption(Caption = "Gisteren")]
        Yesterday,

        [DataItemOption(Caption = "Volgende maand")]
        NextMonth,

        [DataItemOption(Caption = "Volgende week")]
        NextWeek,

        [DataItemOption(Caption = "Morgen")]
        Tomorrow
    }
}
