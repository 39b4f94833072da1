namespace Ixmemex.DataModels
{
    /// <summary>What a data controller reads: a grid of lines, a list, or one record.</summary>
    public interface IDataModel
    {
    }
}
