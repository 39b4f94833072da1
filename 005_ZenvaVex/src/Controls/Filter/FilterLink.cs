using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;

namespace ZenvaVex.Controls.Filter
{
    /// <summary>
    /// A filter of a tab's data selection: a link "Caption: chosen value" that offers its choices
    /// in a menu. Choosing one (or setting a saved state) raises FilterChanged; setting the value
    /// from code does not, so a tab can set several filters and query once.
    /// </summary>
    internal abstract class FilterLink<T> : LinkLabel, IStateFilter
    {
        protected const string All = "(alle)";

        private readonly string _caption;
        private T _value;

        public event EventHandler FilterChanged;

        protected FilterLink(string caption, T value)
        {
            _caption = caption;
            _value = value;
            AutoSize = false;
            LinkBehavior = LinkBehavior.HoverUnderline;
            UpdateText();
        }

        /// <summary>The chosen value; setting it shows it without raising FilterChanged.</summary>
        protected T FilterValue
        {
            get => _value;
            set
            {
                _value = value;
                UpdateText();
            }
        }

        /// <summary>The choices offered, each value with its text; the first is the "all" choice.</summary>
        protected abstract IEnumerable<KeyValuePair<T, string>> GetChoices();

        protected abstract string ToState(T value);

        protected abstract T FromState(string state);

        protected virtual string ValueText(T value)
        {
            foreach (var choice in GetChoices())
                if (Equals(choice.Key, value)) return choice.Value;
            return All;
        }

        protected void UpdateText() => Text = _caption + ": " + ValueText(_value);

        /// <summary>Takes a value as the user's choice: shows it and raises FilterChanged.</summary>
        protected void Choose(T value)
        {
            FilterValue = value;
            FilterChanged?.Invoke(this, EventArgs.Empty);
        }

        public string GetFilterState() => ToState(_value);

        public void SetFilterState(string argument) => Choose(FromState(argument));

        protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            base.OnLinkClicked(e);
            var menu = new ContextMenu();
            foreach (var choice in GetChoices())
            {
                T value = choice.Key;
                var item = new MenuItem(choice.Value) { Checked = Equals(value, _value) };
                item.Click += (sender, args) => Choose(value);
                menu.MenuItems.Add(item);
            }
            AddMenuItems(menu);
            menu.Show(this, new Point(0, Height));
        }

        /// <summary>Further menu items after the choices (e.g. to pick a value in a form).</summary>
        protected virtual void AddMenuItems(ContextMenu menu)
        {
        }
    }

    /// <summary>A filter on an enumeration value; its state is the value's number.</summary>
    internal abstract class EnumFilterLink<T> : FilterLink<T> where T : struct
    {
        protected EnumFilterLink(string caption, T value) : base(caption, value) { }

        protected override string ToState(T value) => Convert.ToInt32(value).ToString();

        protected override T FromState(string state) => int.TryParse(state, out int number) ? (T)Enum.ToObject(typeof(T), number) : DefaultValue;

        protected abstract T DefaultValue { get; }
    }

    /// <summary>A filter on one record of a list (an employee, company, ...); Guid.Empty is all.</summary>
    internal abstract class GuidFilterLink : FilterLink<Guid>
    {
        public const string DEFAULT_STATE = "00000000-0000-0000-0000-000000000000";

        private Dictionary<Guid, string> _records;

        protected GuidFilterLink(string caption) : base(caption, Guid.Empty) { }

        /// <summary>The records offered, read when first needed and again each time the list is opened.</summary>
        protected abstract Dictionary<Guid, string> ReadRecords();

        protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            ForgetRecords();
            base.OnLinkClicked(e);
        }

        protected override IEnumerable<KeyValuePair<Guid, string>> GetChoices()
        {
            if (_records == null) _records = ReadRecords();
            return new[] { new KeyValuePair<Guid, string>(Guid.Empty, All) }.Concat(_records.OrderBy(record => record.Value));
        }

        protected override string ValueText(Guid value)
        {
            if (value == Guid.Empty) return All;
            return base.ValueText(value);
        }

        protected override string ToState(Guid value) => value.ToString();

        protected override Guid FromState(string state) => Guid.TryParse(state, out Guid id) ? id : Guid.Empty;

        /// <summary>Reads the records again the next time they are shown.</summary>
        protected void ForgetRecords() => _records = null;

        public void SetFilterValues(Guid id) => FilterValue = id;

        protected static Dictionary<Guid, string> Records(ICoupleDataList list) => list.GetCoupleDataDictionary();
    }
}
