/*
 * Holds the identifier, name and active flag of one legal entity.
 */
using System;

namespace Ixmemex.DataModels.LegalEntityModels
{
	public class LegalEntityNameDataModel : IDataModel
	{
		public LegalEntityNameDataModel()
		{
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		public bool IsActive { get; set; }
	}
}
