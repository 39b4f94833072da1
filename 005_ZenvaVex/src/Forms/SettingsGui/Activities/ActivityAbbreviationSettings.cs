/*
 * Settings page that lists input abbreviations in a grid, opens entry and edit forms for them, and
 * deletes the selected rows.
 */
using System;
using System.Collections.Generic;
using Norlania.GUI;
using Ixmemex.DataControllers;
using Ixmemex.DataModels;
using ZenvaVex.Forms.SettingsGui.Shared;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.SettingsGui.Activities
{
	internal class ActivityAbbreviationSettings : BaseDataSettings
	{
		public ActivityAbbreviationSettings()
		{
			_info = "In dit scherm stelt u invoerafkortingen in. Deze afkortingen en omschrijvingen kunt u gebruiken tijdens het invoeren van uw tijdregels.";
			_grid = new ActivityAbbreviationGrid();
		}

		protected override void ShowEnterDataForm()
		{
			new ActivityAbbreviationGui.EnterActivityAbbreviations().Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new ActivityAbbreviationGui.EditActivityAbbreviation(id).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			// With zero selected, a notice is shown. A single row is deleted only when
			// ShowMessages on its DeleteValidation returns true. Two or more rows need a Yes on
			// the confirmation and are then deleted by id through the static Delete, without
			// per-row validation.
			if (ids.Count == 0)
			{
				System.Windows.Forms.MessageBox.Show("U heeft geen afkorting geselecteerd.");
			}
			else if (ids.Count == 1)
			{
				// The loop runs once here and only serves to take the single id out of the
				// collection.
				foreach (Guid id in ids)
				{
					ActivityAbbreviation row = new ActivityAbbreviation(id);
					if (row.DeleteValidation().ShowMessages()) row.Delete();
				}
			}

			else if (System.Windows.Forms.MessageBox.Show(String.Format("Weet u zeker dat u {0} afkortingen wilt verwijderen?", ids.Count), "Afkorting verwijderen",
				System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
			{
				foreach (Guid id in ids)
				{
					ActivityAbbreviation.Delete(id);
				}
			}
		}
	}
}
