// Stand-in for ObjectListView (BrightIdeasSoftware): filters that decide which model objects a list shows.
using System;
using System.Linq;

namespace BrightIdeasSoftware
{
    public interface IModelFilter
    {
        bool Filter(object modelObject);
    }

    public class ModelFilter : IModelFilter
    {
        private readonly Predicate<object> _predicate;

        public ModelFilter(Predicate<object> predicate)
        {
            _predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
        }

        public bool Filter(object modelObject) => _predicate(modelObject);
    }

    /// <summary>Keeps the rows where any visible column's text contains every given word, ignoring case.</summary>
    public class TextMatchFilter : IModelFilter
    {
        private readonly ObjectListView _listView;
        private readonly string[] _words;

        public TextMatchFilter(ObjectListView listView, string text)
        {
            _listView = listView ?? throw new ArgumentNullException(nameof(listView));
            _words = (text ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool Filter(object modelObject)
        {
            var texts = _listView.VisibleColumns.Select(column => column.GetStringValue(modelObject)).ToList();
            return _words.All(word => texts.Any(t => t.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0));
        }
    }
}
