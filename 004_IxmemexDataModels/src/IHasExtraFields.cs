/*
 * Contract for models that carry a list of extra fields and a category Id, and that return a
 * single field's value when given its name.
 */
using System;
using System.Collections.Generic;
using Ixmemex.DataModels.SharedModels;

namespace Ixmemex.DataModels
{
    public interface IHasExtraFields
    {
        List<ExtraFieldDataModel> ExtraFields { get; }

        object GetExtraFieldValueByName(string fieldName);
        Guid CategoryId { get; }
    }
}
