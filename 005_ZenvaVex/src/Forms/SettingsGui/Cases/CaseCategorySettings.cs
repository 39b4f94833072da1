/*
 * Manages the case-category list inside the shared data-settings panel. The constructor supplies
 * the help text and a CaseCategoryGrid, and the overrides open the entry form, open the edit form
 * for one id, or delete the selected ids. Deleting one category goes through its own validation,
 * while deleting several goes through a single confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.SettingsGui.Cases
{
	internal class CaseCategorySettings : Shared.BaseDataSettings
	{
		public CaseCategorySettings()
		{
			_info = "Indien gewenst kunt u uw dossiers indelen in categorieën "
				+ "(bijvoorbeeld 'arbeidsrecht', 'strafrecht', ...). "
				+ "Elke categorie kunt u een code geven. Deze code kunt "
				+ "u gebruiken in uw dossiernummering.";
			_grid = new CaseCategoryGrid { Name = "CategoryGrid" };
		}

		protected override void ShowEnterDataForm()
		{
			new ZenvaVex.Forms.CategoryGui.EnterCategories().Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new ZenvaVex.Forms.CategoryGui.EditCategory(id).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			if (ids.Count == 0)
			{
				MessageBox.Show("U heeft geen categorie geselecteerd.");
			}
			else if (ids.Count == 1)
			{
				// Since Count is 1, this loop runs exactly once; it only serves to take the single
				// id out of the ICollection, which has no indexer.
				foreach (Guid id in ids)
				{
					var category = new CaseCategory(id);

					// The category is deleted only when ShowMessages returns true.
					if (category.DeleteValidation().ShowMessages())
					{
						category.Delete();
					}
				}
			}
			else
			{
				if (MessageBox.Show(string.Format("Weet u zeker dat u {0} categorieën wilt verwijderen?", ids.Count),
					"Categorieën verwijderen",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning) == DialogResult.Yes)
				{
					// After one Yes, each id is removed through the static Delete, without the
					// per-item DeleteValidation used in the single-id branch.
					foreach (Guid id in ids)
					{
						CaseCategory.Delete(id);
					}
				}
			}
		}
	}
}
