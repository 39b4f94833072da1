namespace Norlania.Library.DataTypes
{
    /// <summary>A value that goes into the database as the text it gives.</summary>
    public interface IDataValue
    {
        string GetSqlValue();
    }
}
