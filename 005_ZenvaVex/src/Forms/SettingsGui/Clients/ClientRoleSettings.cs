/*
 * Manages the list of roles a relation can hold in a case, inside the shared data-settings panel.
 * The constructor sets the help text and a RoleGrid, and the overrides open EnterRoles or
 * EditRole, or delete the selected ids. An empty selection only shows a notice, a single role is
 * deleted only when its DeleteValidation passes, and several roles are deleted after one Yes/No
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ZenvaVex.GridControls;
using global::ZenvaVex.Forms.RoleGui;
using global::ZenvaVex.Forms.SettingsGui.Shared;
using global::UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.SettingsGui.Clients
{
	internal class ClientRoleSettings : BaseDataSettings
	{
		public ClientRoleSettings()
		{
			_info = "Elke relatie heeft een bepaalde rol in een dossier. "
				+ "Er zijn enkele standaard rollen zoals 'cliënt', 'wederpartij', "
				+ "'advocaat wederpartij', 'debiteur' en 'rechtbank'. "
				+ "Deze lijst kunt u zelf uitbreiden op dit scherm. "
				+ "Bijvoorbeeld met rollen als 'deskundige' of 'getuige'.";

			_grid = new RoleGrid { Name = "RoleGrid" };
		}

		protected override void ShowEnterDataForm()
		{
			new EnterRoles().Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new EditRole(id).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			if (ids.Count == 0)
			{
				MessageBox.Show("U heeft geen rol geselecteerd.");
			}
			else if (ids.Count == 1)
			{
				// Runs once because Count is 1; this is how the sole id is read from the
				// ICollection.
				foreach (Guid id in ids)
				{
					var role = new Role(id);

					// The role is deleted only when ShowMessages returns true.
					if (role.DeleteValidation().ShowMessages())
					{
						role.Delete();
					}
				}
			}
			else
			{
				if (MessageBox.Show(string.Format("Weet u zeker dat u {0} rollen wilt verwijderen?", ids.Count),
					"Rollen verwijderen",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning) == DialogResult.Yes)
				{
					// After one confirmation, every id goes to the static Role.Delete, without the
					// DeleteValidation check used for a single role.
					foreach (Guid id in ids)
					{
						Role.Delete(id);
					}
				}
			}
		}
	}
}
