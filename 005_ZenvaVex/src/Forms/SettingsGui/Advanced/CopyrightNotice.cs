using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;

namespace ZenvaVex.Forms.SettingsGui.Advanced
{
	internal class CopyrightNotice : UriosControl, ISettingPanel
	{
		#region FIELDS

		/// <summary>
		/// Bottom edge of the last label added; it starts at 0 and becomes the Top of the next
		/// notice.
		/// </summary>
		private int _top;

		#endregion

		#region PUBLIC METHODS

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// The version line shows the first three version parts followed by the revision, and
			// the major version is placed after the start year.
			AddCopyrightNotice("Ixmemex" + Environment.NewLine +
			                   $"Versie {Program.AppVersion.ToString(3)} build {Program.AppVersion.Revision}" + Environment.NewLine +
			                   "2018-" + Program.AppVersion.ToString(1) + " Ixmemex B.V." + Environment.NewLine +
			                   "2010-2017 Norlania B.V. h.o.d.n. Ixmemex" + Environment.NewLine +
			                   "2001-2010 Pieter Jansen h.o.d.n. Norlania" + Environment.NewLine +
			                   "1999-2001 Pieter Jansen" + Environment.NewLine +
			                   "(c) Alle rechten voorbehouden. Deze software is auteursrechtelijk beschermd.");

			AddCopyrightNotice("Silk Icon Set" + Environment.NewLine +
			                   "Versie 1.3" + Environment.NewLine +
			                   "2006 Karel de Vries h.o.d.n. iconen.example" + Environment.NewLine +
			                   "(cc) Sommige rechten voorbehouden. Creative Commons Naamsvermelding 2.5." + Environment.NewLine +
			                   "Licentie: http://creativecommons.org/licenses/by/2.5/nl/legalcode");
		}

		private void AddCopyrightNotice(string copyright)
		{
			var label = new Label();
			label.AutoSize = false;
			label.Top = _top;
			label.Width = DpiAwareX(600);
			// Fifteen units per text line plus two lines of spacing, then scaled: a count of 7
			// lines gives 15 * (2 + 7) = 135 units.
			label.Height = DpiAwareX(15 * (2 + StringTools.NumberOfLines(copyright)));
			label.Text = copyright;
			Controls.Add(label);
			_top = label.Bottom;
		}

		/// <summary>
		/// There is nothing to check or store, because the panel only displays text.
		/// </summary>
		public void Validate(DataValidation validation){}

		public void Save(){}

		public UriosControl Panel => this;

		#endregion
	}
}
