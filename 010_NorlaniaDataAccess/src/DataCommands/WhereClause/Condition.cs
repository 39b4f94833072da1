namespace Norlania.DataAccess.DataCommands.WhereClause
{
    /// <summary>One field condition of a sub-select, for WhereConditions.AddWhereIn.</summary>
    public class Condition
    {
        public string FieldName { get; set; }
        public object Value { get; set; }
        public DbFieldComparer Comparer { get; set; } = DbFieldComparer.Equal;
    }
}
