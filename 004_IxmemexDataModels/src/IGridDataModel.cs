/*
 * Contract for a grid model that stores line models keyed by Guid. It offers adding, lookup,
 * counting and enumeration of lines, and both the lookup and the enumeration also come as generic
 * forms typed to a chosen IDataModel type.
 */
using System;
using System.Collections.Generic;

namespace Ixmemex.DataModels
{
    public interface IGridDataModel : IDataModel
    {
        void Add(Guid id, IDataModel lineModel);

        bool TryGetValue(Guid id, out IDataModel lineModel);

        bool TryGetValue<T>(Guid id, out T lineModel)
            where T : IDataModel;

        Int32 Count { get; }

        IEnumerable<IDataModel> GetAllLines();

        IEnumerable<T> GetAllLines<T>()
            where T : IDataModel;
    }
}
