using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Autofac;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.CommandLineArguments;

namespace UriosCommon
{
    /// <summary>Helpers that every part of the program uses.</summary>
    public static class GlobalMethods
    {
        /// <summary>
        /// Minutes in the office's time notation (setting ActivityTimeNotation): 90 minutes gives
        /// "1:30", "1,5" or "1,50".
        /// </summary>
        public static string FormatDuration(int minutes)
        {
            var notation = (Configuration.TimeNotation)Configuration.Instance.GetSettingAsInteger("ActivityTimeNotation", (int)Configuration.TimeNotation.Hours);
            switch (notation)
            {
                case Configuration.TimeNotation.DecimalOne:
                    return NorlaniaToStringConverter.MinutesToOneDecimalClock(minutes);
                case Configuration.TimeNotation.DecimalTwo:
                    return NorlaniaToStringConverter.MinutesToTwoDecimalClock(minutes);
                default:
                    return NorlaniaToStringConverter.MinutesToDigitalClock(minutes);
            }
        }

        /// <summary>The program's services (LocalConfig, Configuration, FileController), registered at start-up.</summary>
        public static IContainer AutofacContainer { get; set; }

        /// <summary>An amount with the office's currency symbol: "€ 1.234,56".</summary>
        public static string MoneyToPrintableStringWithCurrencySymbol(this decimal amount)
        {
            return Configuration.Instance.CurrencySymbol + " " + amount.MoneyToPrintableString();
        }

        /// <summary>An amount with the currency symbol, written as the language writes numbers ("€ 1.234,56", "€ 1,234.56").</summary>
        public static string MoneyToPrintableStringWithCurrencySymbol(decimal amount, Norlania.Library.DataTypes.Language language)
        {
            return Configuration.Instance.CurrencySymbol + " " + amount.ToString("N2", Norlania.Library.DataTypes.LanguageTools.Instance.GetCulture(language));
        }

        /// <summary>
        /// Opens the program's activity entry (ZenvaVex.exe beside this library, on the same config
        /// file, with the computer's default employee) for a case and a description, to time a new
        /// activity. The entry form has one size, whatever sizeMode asks. Problems are shown over owner.
        /// </summary>
        public static void StartStopwatch(IWin32Window owner, Case @case, string description, StopwatchFormSizeMode sizeMode)
        {
            string program = Path.Combine(Path.GetDirectoryName(typeof(GlobalMethods).Assembly.Location), "ZenvaVex.exe");
            if (!File.Exists(program))
            {
                MessageBox.Show(owner, string.Format("Kan '{0}' niet vinden.", program), "Stopwatch starten", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string arguments = string.Format("/config \"{0}\" /newActivity /case {1} /description \"{2}\"",
                LocalConfig.Instance.ConfigFile, @case?.Id ?? System.Guid.Empty, (description ?? string.Empty).Replace("\"", "'"));
            Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
        }
    }
}
