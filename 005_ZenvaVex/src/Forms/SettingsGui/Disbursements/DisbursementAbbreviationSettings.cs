/*
 * A settings page, built on BaseDataSettings, for the input abbreviations of disbursements. The
 * constructor sets the info text and the grid. The overrides open the entry and edit forms. A
 * single deletion is validated before deleting, while several deletions are confirmed once and
 * then deleted by id without further checks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Forms.DisbursementAbbreviationGui;
using ZenvaVex.Forms.SettingsGui.Shared;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.SettingsGui.Disbursements
{
	/// <summary>Settings page of the input abbreviations of disbursements.</summary>
	internal class DisbursementAbbreviationSettings : BaseDataSettings
	{
		public DisbursementAbbreviationSettings()
		{
			_info = "In dit scherm stelt u invoerafkortingen in. Deze afkortingen en omschrijvingen kunt u gebruiken tijdens het invoeren van uw verschotten.";
			_grid = new DisbursementAbbreviationGrid();
		}

		protected override void ShowEnterDataForm()
		{
			new EnterDisbursementAbbreviations().Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new EditDisbursementAbbreviation(id).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			// With one id, DeleteValidation decides and shows its messages. The foreach only takes
			// the sole element of the collection.
			if (ids.Count == 1)
			{
				foreach (Guid id in ids)
				{
					var row = new DisbursementAbbreviation(id);
					if (row.DeleteValidation().ShowMessages()) row.Delete();
				}
			}
			else if (MessageBox.Show(string.Format("Weet u zeker dat u {0} afkortingen wilt verwijderen?", ids.Count), "Afkorting verwijderen",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				// Each id is deleted through the static Delete, without a validation per row.
				foreach (Guid id in ids)
					DisbursementAbbreviation.Delete(id);
			}
		}
	}
}
