using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixmemex.DataModels
{
    /// <summary>
    /// Grid lines keyed by id, in the order they were added. Adding an id twice throws. Lines are
    /// added by one reader first; the readers that follow only look lines up, so lookups may run
    /// in parallel.
    /// </summary>
    public class GridDataModel : IGridDataModel
    {
        private readonly Dictionary<Guid, IDataModel> _lines = new Dictionary<Guid, IDataModel>();
        private readonly List<IDataModel> _order = new List<IDataModel>();

        public void Add(Guid id, IDataModel lineModel)
        {
            _lines.Add(id, lineModel);
            _order.Add(lineModel);
        }

        public bool TryGetValue(Guid id, out IDataModel lineModel)
        {
            return _lines.TryGetValue(id, out lineModel);
        }

        public bool TryGetValue<T>(Guid id, out T lineModel)
            where T : IDataModel
        {
            if (_lines.TryGetValue(id, out IDataModel line) && line is T typed)
            {
                lineModel = typed;
                return true;
            }
            lineModel = default(T);
            return false;
        }

        public Int32 Count => _lines.Count;

        public IEnumerable<IDataModel> GetAllLines()
        {
            return _order.ToList();
        }

        public IEnumerable<T> GetAllLines<T>()
            where T : IDataModel
        {
            return _order.OfType<T>().ToList();
        }
    }
}
