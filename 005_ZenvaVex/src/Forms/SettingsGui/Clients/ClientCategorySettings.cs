/*
 * Manages client categories inside the shared data-settings panel. The constructor sets the help
 * text and a ClientCategoryGrid, and the overrides open ClientEnterCategories or
 * ClientEditCategory, or delete the selected ids. Deletion branches on the count: none shows a
 * notice, one is checked through the category's DeleteValidation, and several are removed after
 * one Yes/No confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


using ZenvaVex.Forms.SettingsGui.Clients;
using ZenvaVex.GridControls;

using global::ZenvaVex.Forms.SettingsGui.Shared;
using global::ZenvaVex.Forms.CategoryGui;

using global::UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.SettingsGui.Clients
{
	internal class ClientCategorySettings : BaseDataSettings
	{
		public ClientCategorySettings()
		{
			_info = "Indien gewenst kunt u uw cliënten indelen in categorieën "
				+ "(bijvoorbeeld 'particulieren', 'ondernemers').";
			
			_grid = new ClientCategoryGrid { Name = "ClientCategoryGrid" };
		}

		protected override void ShowEnterDataForm()
		{
			new ClientEnterCategories().Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new ClientEditCategory(id).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			if (ids.Count == 0)
			{
				MessageBox.Show("U heeft geen categorie geselecteerd.");
			}
			else if (ids.Count == 1)
			{
				// Count is 1 here, so this loop only takes the single id out of the collection.
				foreach (Guid id in ids)
				{
					var category = new ClientCategory(id);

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
					// Each id goes to the static ClientCategory.Delete once the user confirms,
					// without running DeleteValidation per item.
					foreach (Guid id in ids)
					{
						ClientCategory.Delete(id);
					}
				}
			}
		}
	}
}
