using System.Drawing.Printing;

namespace Norlania.Library.Printing
{
    public static class SharedPrinterTools
    {
        /// <summary>Whether two printer settings print alike (printer, tray, duplex, copies), so their documents can go in one job.</summary>
        public static bool PrintersSettingsAreEqual(PrinterSettings first, PrinterSettings second)
        {
            if (first == null || second == null)
                return first == second;
            return first.PrinterName == second.PrinterName
                   && first.DefaultPageSettings.PaperSource?.SourceName == second.DefaultPageSettings.PaperSource?.SourceName
                   && first.Duplex == second.Duplex
                   && first.Copies == second.Copies;
        }
    }
}
