/*
 * A settings page, built on BaseDataSettings, for the input abbreviations of agenda items and
 * deadlines. The constructor supplies the explanatory text and the grid. The overrides open the
 * entry form, the edit form for one id, or delete the chosen ids. A single deletion shows its
 * validation messages and deletes only if they allow it. Several deletions are confirmed once with
 * a yes/no question and then deleted by id, without validating each row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Forms.DeadlineAbbreviationGui;
using ZenvaVex.Forms.SettingsGui.Shared;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.SettingsGui.Agenda
{
	/// <summary>Settings page of the input abbreviations of agenda items and deadlines.</summary>
	internal class AgendaTasksSettings : BaseDataSettings
	{
		public AgendaTasksSettings()
		{
			_info = "In dit scherm stelt u invoerafkortingen in. Deze afkortingen en omschrijvingen kunt u gebruiken tijdens het invoeren van afspraken en termijnen.";
			_grid = new DeadlineAbbreviationGrid();
		}

		protected override void ShowEnterDataForm()
		{
			new EnterDeadlineAbbreviations().Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new EditDeadlineAbbreviation(id).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			// ICollection has no indexer, so the single id is taken with a foreach.
			if (ids.Count == 1)
			{
				foreach (Guid id in ids)
				{
					var row = new DeadlineAbbreviation(id);
					if (row.DeleteValidation().ShowMessages()) row.Delete();
				}
			}
			else if (MessageBox.Show(string.Format("Weet u zeker dat u {0} afkortingen wilt verwijderen?", ids.Count), "Afkorting verwijderen",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				foreach (Guid id in ids)
					DeadlineAbbreviation.Delete(id);
			}
		}
	}
}
