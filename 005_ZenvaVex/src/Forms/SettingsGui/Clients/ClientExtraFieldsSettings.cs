/*
 * A settings page, built on BaseDataSettings, for the extra fields of relations. It uses an
 * ExtraFieldGrid and the edit form, both set to ExtraFieldFor.Client. A new field opens the edit
 * form with Guid.Empty as its id. One deletion goes through DeleteValidation and its messages.
 * Several deletions ask once for confirmation and then delete each id directly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Forms.ExtraFieldGui;
using ZenvaVex.Forms.SettingsGui.Shared;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.SettingsGui.Clients
{
	/// <summary>Settings page of the extra fields of relations, as ExtraFieldsSettings is for cases.</summary>
	internal class ClientExtraFieldsSettings : BaseDataSettings
	{
		public ClientExtraFieldsSettings()
		{
			_info = "Als u extra informatie in vaste velden bij uw relaties wilt opslaan dan is dat mogelijk door het aanmaken van extra velden. "
				+ "De sjablooncodes die u de velden kunt geven worden gebruikt in de Module Documentenbeheer.";
			// The grid name carries "Client", which tells it apart from the grid of case extra
			// fields.
			_grid = new ExtraFieldGrid(ExtraFieldFor.Client) { Name = "ExtraClientFieldGrid" };
		}

		protected override void ShowEnterDataForm()
		{
			// Guid.Empty as id opens the form for a new field rather than an existing one.
			new EditExtraField(Guid.Empty, "Extra relatievelden invoeren", ExtraFieldFor.Client).Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new EditExtraField(id, "Extra relatieveld bewerken", ExtraFieldFor.Client).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			// Only a single deletion is validated. A multiple deletion relies on the confirmation
			// question alone.
			if (ids.Count == 1)
			{
				foreach (Guid id in ids)
				{
					var extraField = new ExtraField(id);
					if (extraField.DeleteValidation().ShowMessages())
						extraField.Delete();
				}
			}
			else if (MessageBox.Show(string.Format("Weet u zeker dat u {0} velden wilt verwijderen?", ids.Count), "Velden verwijderen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				foreach (Guid id in ids)
					ExtraField.Delete(id);
			}
		}
	}
}
