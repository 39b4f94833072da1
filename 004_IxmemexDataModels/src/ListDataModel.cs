using System.Collections.Generic;

namespace Ixmemex.DataModels
{
    /// <summary>A plain list of models, in the order they were read.</summary>
    public class ListDataModel : List<IDataModel>, IDataModel
    {
    }
}
