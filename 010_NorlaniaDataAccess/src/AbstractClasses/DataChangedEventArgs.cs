/*
 * Carries the kind of change and the Guid of the affected record to DataChangedEventHandler
 * listeners.
 */
using System;

namespace Norlania.DataAccess.AbstractClasses
{
    /// <summary>Tells listeners which record changed and how.</summary>
    public class DataChangedEventArgs : EventArgs
    {
        public enum DataAction
        {
            New,
            /// <summary>
            /// Insert and Update share the values of New and Edit, so a switch may list only one
            /// name of each pair.
            /// </summary>
            Insert = New,
            Edit,
            Update = Edit,
            Delete,
            Refresh,
            SetClean
        }

        public DataChangedEventArgs(DataAction action, Guid id)
        {
            Action = action;
            Id = id;
        }

        public DataAction Action { get; }
        public Guid Id { get; }
    }

    public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);
}
