using System;

namespace Norlania.BusinessLogic
{
    /// <summary>An entity that panels read from and write to, and that is opened and saved by its id.</summary>
    public interface IBusinessObject
    {
        void Open(Guid id);
        void Save();
    }

    /// <summary>A panel that holds the business object it edits.</summary>
    public interface IBusinessObjectContainer
    {
        IBusinessObject BusinessObject { get; }
    }

    /// <summary>Where a business object stands against the database.</summary>
    public enum DataStatus
    {
        Unchanged,
        New,
        Modified,
        Deleted
    }
}
