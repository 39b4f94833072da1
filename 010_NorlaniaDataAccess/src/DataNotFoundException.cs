using System;

namespace Norlania.DataAccess
{
    /// <summary>Thrown when a record that is asked for by its id does not exist (any more).</summary>
    public class DataNotFoundException : Exception
    {
        public DataNotFoundException(string message) : base(message) { }

        public DataNotFoundException(string table, Guid id)
            : base(string.Format("Record {0} niet gevonden in {1}.", id, table)) { }
    }
}
