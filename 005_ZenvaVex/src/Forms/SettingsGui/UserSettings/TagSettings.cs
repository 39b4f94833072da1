/*
 * The labels page fills BaseDataSettings with an info text and a TagGrid, and supplies the forms
 * for adding and editing labels and the deletion of a selection. Deletion asks once for the whole
 * selection, then deletes each id in turn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Forms.SettingsGui.Shared;
using ZenvaVex.Forms.TagGui;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.SettingsGui.UserSettings
{
	/// <summary>Settings page of the labels (code, name, colour and the kinds of data they are for).</summary>
	internal class TagSettings : BaseDataSettings
	{
		public TagSettings()
		{
			_info = "Met labels kunt u relaties, dossiers, tijdregels, verschotten, declaraties, herinneringen en agenda-items "
				+ "markeren. Per label geeft u aan voor welke gegevens het beschikbaar is.";
			_grid = new TagGrid { Name = "TagGrid" };
		}

		protected override void ShowEnterDataForm()
		{
			new EnterTags().Show();
		}

		protected override void ShowEditDataForm(Guid id)
		{
			new EditTag(id).Show();
		}

		protected override void DeleteData(ICollection<Guid> ids)
		{
			// One id gives the singular question; three give "Weet u zeker dat u 3 labels wilt
			// verwijderen?".
			string question = ids.Count == 1 ? "Weet u zeker dat u het geselecteerde label wilt verwijderen?"
				: string.Format("Weet u zeker dat u {0} labels wilt verwijderen?", ids.Count);
			// Any answer other than Yes leaves every label in place.
			if (MessageBox.Show(question, "Labels verwijderen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
				return;
			foreach (Guid id in ids)
				UriosCommon.BusinessLayer.Entities.Tag.Delete(id);
		}
	}
}
