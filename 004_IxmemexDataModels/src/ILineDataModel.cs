/*
 * Marks a data model as one grid line identified by a read-only Guid Id.
 */
using System;

namespace Ixmemex.DataModels
{
    public interface ILineDataModel : IDataModel
    {
        Guid Id { get; }
    }
}
