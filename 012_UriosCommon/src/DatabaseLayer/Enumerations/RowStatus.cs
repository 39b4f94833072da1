/*
 * Deletion flag of a row: 0 means active, 1 means deleted.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    public enum RowStatus
    {
        IsActive = 0,
        HasBeenDeleted = 1,
    }
}
