using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using UriosCommon.BusinessLayer;

namespace UriosCommon
{
    /// <summary>
    /// The printer, tray and duplex choice for each kind of printout (key such as
    /// "PrintingFinalInvoice"), kept as the local settings key + "Printer", key + "Tray" (the
    /// paper source's name) and key + "Duplex". An empty printer stands for the default printer.
    /// </summary>
    public static class PrinterTools
    {
        /// <summary>The kinds of printout whose printer is chosen per computer.</summary>
        public static readonly string[] PrinterSettingKeys =
        {
            "PrintingConceptInvoice", "PrintingFinalInvoice", "PrintingFinalInvoiceExtraPages", "PrintingConceptSpecification",
            "PrintingFinalSpecification", "PrintingCopyInvoice", "PrintingCopySpecification",
        };

        /// <summary>Printer, tray and duplex controls of one kind of printout; the tray list follows the chosen printer.</summary>
        public class PrinterSettingControls
        {
            public PrinterSettingControls(bool withDuplex)
            {
                PrinterComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                TrayComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                if (withDuplex)
                    DuplexCheckBox = new CheckBox();
                PrinterComboBox.SelectedIndexChanged += (sender, e) => FillTrays();
            }

            public ComboBox PrinterComboBox { get; }
            public ComboBox TrayComboBox { get; }
            /// <summary>Null when the controls were made without duplex.</summary>
            public CheckBox DuplexCheckBox { get; }

            public string PrinterName => PrinterComboBox.SelectedItem as string ?? string.Empty;
            public string TrayName => TrayComboBox.SelectedItem as string ?? string.Empty;
            public bool Duplex => DuplexCheckBox?.Checked ?? false;

            private void FillTrays()
            {
                TrayComboBox.Items.Clear();
                var settings = new PrinterSettings { PrinterName = PrinterName };
                if (settings.IsValid)
                    foreach (PaperSource source in settings.PaperSources)
                        TrayComboBox.Items.Add(source.SourceName);
                if (TrayComboBox.Items.Count > 0)
                    TrayComboBox.SelectedIndex = 0;
            }
        }

        public static void FillComboBoxWithPrinters(ComboBox comboBox)
        {
            comboBox.Items.Clear();
            foreach (string printer in PrinterSettings.InstalledPrinters)
                comboBox.Items.Add(printer);
            string defaultPrinter = new PrinterSettings().PrinterName;
            if (comboBox.Items.Contains(defaultPrinter))
                comboBox.SelectedItem = defaultPrinter;
            else if (comboBox.Items.Count > 0)
                comboBox.SelectedIndex = 0;
        }

        /// <summary>Shows the stored choice of a kind of printout in its controls (when the printer is still there).</summary>
        public static void ReadLocalPrinterSetting(string key, PrinterSettingControls controls)
        {
            string printer = Configuration.Instance.GetSettingAsString(key + "Printer");
            if (printer.Length > 0 && controls.PrinterComboBox.Items.Contains(printer))
                controls.PrinterComboBox.SelectedItem = printer;
            string tray = Configuration.Instance.GetSettingAsString(key + "Tray");
            if (tray.Length > 0 && controls.TrayComboBox.Items.Contains(tray))
                controls.TrayComboBox.SelectedItem = tray;
            if (controls.DuplexCheckBox != null)
                controls.DuplexCheckBox.Checked = Configuration.Instance.GetSettingAsBoolean(key + "Duplex", false);
        }

        /// <summary>The printer settings the controls stand for (the stored ones without controls); the key names the kind of printout.</summary>
        public static void SetPrinterSettings(string key, out PrinterSettings settings, PrinterSettingControls controls)
        {
            string printer = controls?.PrinterName ?? Configuration.Instance.GetSettingAsString(key + "Printer");
            string tray = controls?.TrayName ?? Configuration.Instance.GetSettingAsString(key + "Tray");
            bool duplex = controls?.Duplex ?? Configuration.Instance.GetSettingAsBoolean(key + "Duplex", false);

            settings = new PrinterSettings();
            if (printer.Length > 0)
                settings.PrinterName = printer;
            if (!settings.IsValid)
                return;
            PaperSource source = settings.PaperSources.Cast<PaperSource>().FirstOrDefault(s => s.SourceName == tray);
            if (source != null)
                settings.DefaultPageSettings.PaperSource = source;
            if (settings.CanDuplex)
                settings.Duplex = duplex ? Duplex.Vertical : Duplex.Simplex;
        }

        /// <summary>Forgets stored printers that this computer no longer has, so those printouts go to the default printer.</summary>
        public static void CheckAllLocalPrinterSettings()
        {
            var installed = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            foreach (string key in PrinterSettingKeys)
            {
                string printer = Configuration.Instance.GetSettingAsString(key + "Printer");
                if (printer.Length > 0 && !installed.Contains(printer))
                {
                    Configuration.Instance.SetLocalSetting(key + "Printer", string.Empty);
                    Configuration.Instance.SetLocalSetting(key + "Tray", string.Empty);
                }
            }
        }
    }
}
