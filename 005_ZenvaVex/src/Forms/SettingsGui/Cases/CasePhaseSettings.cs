/*
 * Manages the case-phase list inside the shared data-settings panel. The constructor sets the help
 * text and a PhaseGrid, and the overrides open the phase entry or edit forms or delete the
 * selected ids. As with the other list panels, the delete path depends on how many ids are
 * selected: none, one or several.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using global::ZenvaVex.GridControls;
using global::UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.SettingsGui.Cases
{
	internal class CasePhaseSettings : global::ZenvaVex.Forms.SettingsGui.Shared.BaseDataSettings
	{
		public CasePhaseSettings()
		{
			_info = "Standaard ondersteund Urios de fases 'lopend', 'gesloten' en 'gearchiveerd'. "
				+ "Deze lijst kunt u hier zelf uitbreiden.";
			
			_grid = new PhaseGrid { Name = "PhaseGrid" };
		}

		protected override void ShowEnterDataForm()
		{
			new ZenvaVex.Forms.PhaseGui.EnterPhases().Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new ZenvaVex.Forms.PhaseGui.EditPhase(id).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			if (ids.Count == 0)
			{
				MessageBox.Show("U heeft geen fase geselecteerd.");
			}
			else if (ids.Count == 1)
			{
				// Runs once because Count is 1; the loop just extracts the only id from the
				// collection.
				foreach (Guid id in ids)
				{
					var phase = new Phase(id);

					// The phase is deleted only when ShowMessages returns true.
					if (phase.DeleteValidation().ShowMessages())
					{
						phase.Delete();
					}
				}
			}
			else
			{
				if (MessageBox.Show(string.Format("Weet u zeker dat u {0} fasen wilt verwijderen?", ids.Count),
					"Fasen verwijderen",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning) == DialogResult.Yes)
				{
					// The bulk path relies on the single Yes/No answer and calls the static Delete
					// for each id with no DeleteValidation.
					foreach (Guid id in ids)
					{
						Phase.Delete(id);
					}
				}
			}
		}
	}
}
