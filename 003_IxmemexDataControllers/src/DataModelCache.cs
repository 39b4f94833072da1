/*
 * Holds one cached read result: the model, the where string it was read for, and the local and
 * server times used to judge freshness.
 */
using System;
using Ixmemex.DataModels;

namespace Ixmemex.DataControllers
{
    public class DataModelCache
    {
        public DateTime LastModifiedLocalTime { get; set; }
        public DateTime LastModifiedServerTime { get; set; }
        public string WhereStatement { get; set; }
        public IDataModel DataModel { get; set; }

        public DataModelCache()
        {
            LastModifiedLocalTime = DateTime.Now;
        }
    }
}
