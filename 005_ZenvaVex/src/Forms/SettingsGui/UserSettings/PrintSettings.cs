/*
 * Combines office-wide checkboxes from Build, handled by KeySettingsPanel, with a printer group
 * added on the first paint outside its field list. The printer group has one row per entry in
 * Printouts, each with a printer list, a tray list and a duplex box. Save first runs the base
 * save, then writes every printer row as local settings.
 */
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using ZenvaVex.Forms.SettingsGui.Shared;
using static UriosCommon.PrinterTools;

namespace ZenvaVex.Forms.SettingsGui.UserSettings
{
	/// <summary>
	/// Printing: which copies are printed (office settings), and the printer, tray and duplex of
	/// each kind of printout on this computer (local settings).
	/// </summary>
	internal class PrintSettings : KeySettingsPanel
	{
		/// <summary>
		/// Each key is a prefix: the row's choices are stored as the key plus "Printer", "Tray" and
		/// "Duplex".
		/// </summary>
		private static readonly (string Key, string Caption)[] Printouts =
		{
			("PrintingConceptInvoice", "Conceptdeclaratie"), ("PrintingFinalInvoice", "Definitieve declaratie"),
			("PrintingFinalInvoiceExtraPages", "Vervolgpagina's declaratie"), ("PrintingConceptSpecification", "Conceptspecificatie"),
			("PrintingFinalSpecification", "Definitieve specificatie"), ("PrintingCopyInvoice", "Kopie declaratie"),
			("PrintingCopySpecification", "Kopie specificatie"),
		};

		private PrinterSettingControls[] _controls;

		protected override void Build()
		{
			Group("Afdrukken bij definitief maken");
			Check("een kopie van de declaratie afdrukken", "PrintingPrintInvoiceCopy");
			Check("de specificatie afdrukken", "PrintingPrintSpecification");
			Check("een kopie van de specificatie afdrukken", "PrintingPrintSpecificationCopy");
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Read before base.OnPaint, because the first paint sets _initialized there; after
			// that call it is always true.
			bool first = !_initialized;
			base.OnPaint(e);
			if (first) AddPrinterGroup();
		}

		private void AddPrinterGroup()
		{
			int top = 0;
			// The lowest bottom among the existing controls puts the printer group below the
			// groups made by Build.
			foreach (Control control in Controls) top = System.Math.Max(top, control.Bottom);
			NorlaniaControlBox group = GuiMethods.CreateGroup("Printer en lade op deze computer", top, this);
			int y = group.InnerTop;
			_controls = new PrinterSettingControls[Printouts.Length];
			for (int i = 0; i < Printouts.Length; i++)
			{
				var controls = _controls[i] = new PrinterSettingControls(true);
				group.Controls.Add(GuiMethods.CreateLabel(Printouts[i].Caption, group.InnerLeft, y + _y2));
				// Columns: caption at InnerLeft, printer list at _x150, then tray and duplex each
				// to the right of the previous control.
				controls.PrinterComboBox.SetBounds(group.InnerLeft + _x150, y, _x200, _y20);
				controls.TrayComboBox.SetBounds(controls.PrinterComboBox.Right + _x5, y, _x150, _y20);
				controls.DuplexCheckBox.SetBounds(controls.TrayComboBox.Right + _x10, y, _x100, _y20);
				controls.DuplexCheckBox.Text = "dubbelzijdig";
				group.Controls.AddRange(new Control[] { controls.PrinterComboBox, controls.TrayComboBox, controls.DuplexCheckBox });
				FillComboBoxWithPrinters(controls.PrinterComboBox);
				ReadLocalPrinterSetting(Printouts[i].Key, controls);
				y += _y25;
			}
			group.Height = y + _y5;
		}

		public override void Save()
		{
			base.Save();
			// _controls is null when the page was never painted, and then only the base save runs.
			if (_controls == null) return;
			for (int i = 0; i < Printouts.Length; i++)
				SavePrinterAndTrayLocalSetting(Printouts[i].Key, _controls[i]);
		}

		/// <summary>Stores the printer, tray and duplex chosen for a kind of printout on this computer.</summary>
		public static void SavePrinterAndTrayLocalSetting(string key, PrinterSettingControls controls)
		{
			// For "PrintingCopyInvoice" this writes "PrintingCopyInvoicePrinter",
			// "PrintingCopyInvoiceTray" and "PrintingCopyInvoiceDuplex".
			if (controls == null) return;
			Configuration.Instance.SetLocalSetting(key + "Printer", controls.PrinterName);
			Configuration.Instance.SetLocalSetting(key + "Tray", controls.TrayName);
			Configuration.Instance.SetLocalSetting(key + "Duplex", controls.Duplex);
		}
	}
}
