/*
 * Four small screens for the two kinds of category, case and client. Each pairs the shared entry
 * form or single-tab edit form with a code/name panel typed to its category class, so entry,
 * validation and saving run through EnterItems, EditItem and CodeNamePanel.
 */
using System;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.CategoryGui
{
	internal class EnterCategories : EnterItems
	{
		public EnterCategories() : base("Dossiercategorieën invoeren", new CodeNamePanel<CaseCategory>("Afkorting", "Categorienaam")) { }
	}

	internal class EditCategory : EditItem
	{
		/// <summary>
		/// The edit form gets a category object built from the id as its business object, which the
		/// panel then reads from and writes to.
		/// </summary>
		public EditCategory(Guid id)
			: base("Categorie bewerken", "Verwijder categorie", "Categorie", new CaseCategory(id), new CodeNamePanel<CaseCategory>("Afkorting", "Categorienaam")) { }
	}

	internal class ClientEnterCategories : EnterItems
	{
		public ClientEnterCategories() : base("Relatiecategorieën invoeren", new CodeNamePanel<ClientCategory>("Afkorting", "Categorienaam")) { }
	}

	internal class ClientEditCategory : EditItem
	{
		public ClientEditCategory(Guid id)
			: base("Categorie bewerken", "Verwijder categorie", "Categorie", new ClientCategory(id), new CodeNamePanel<ClientCategory>("Afkorting", "Categorienaam")) { }
	}
}
