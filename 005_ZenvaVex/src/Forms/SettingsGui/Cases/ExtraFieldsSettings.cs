/*
 * Settings panel for extra case fields. It gives the base panel its explanatory text and a grid of
 * case fields, opens an edit form to add or change a field, and deletes the fields selected in the
 * grid.
 */
namespace ZenvaVex.Forms.SettingsGui.Cases
{
	using System.Windows.Forms;
	using ZenvaVex.Forms.ExtraFieldGui;
	using ZenvaVex.Forms.SettingsGui.Shared;
	using ZenvaVex.GridControls;
	using UriosCommon.BusinessLayer.Entities;

	internal class ExtraFieldsSettings : BaseDataSettings
	{
		public ExtraFieldsSettings()
		{
			_info = "Als u extra informatie informatie in vaste velden bij uw dossiers wilt opslaan dan is dat mogelijk door het aanmaken van extra velden. De sjablooncodes die u de velden kunt geven worden gebruikt in de Module Documentenbeheer.";
			_grid = new ExtraFieldGrid(ExtraFieldFor.Case) { Name = "ExtraCaseFieldGrid" };
		}

		protected override void ShowEnterDataForm()
		{
			// The same form serves both adding and editing. Here it gets Guid.Empty, while editing
			// passes the selected row's id.
			var frm = new EditExtraField(System.Guid.Empty, "Extra dossiervelden invoeren", ExtraFieldFor.Case);
			frm.Show();
		}

		protected override void ShowEditDataForm(System.Guid id)
		{
			var frm = new EditExtraField(id, "Extra dossierveld bewerken", ExtraFieldFor.Case);
			frm.Show();
		}

		protected override void DeleteData(System.Collections.Generic.ICollection<System.Guid> ids)
		{
			if (ids.Count == 0)
			{
				MessageBox.Show("U heeft geen veld geselecteerd.");
				return;
			}
			// A single field is deleted only when ShowMessages on its DeleteValidation result
			// returns true. Several fields share one Yes/No confirmation and are then removed one
			// by one with the static Delete.
			if (ids.Count == 1)
			{
				foreach (var id in ids)
				{
					ExtraField extraField = new ExtraField(id);
					if (extraField.DeleteValidation().ShowMessages())
						extraField.Delete();
				}
			}
			else
				if (MessageBox.Show(string.Format("Weet u zeker dat u {0} velden wilt verwijderen?", ids.Count), "Velden verwijderen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
					foreach (var id in ids)
						ExtraField.Delete(id);
		}
	}
}
