// Stand-in for ObjectListView (BrightIdeasSoftware): a list column that reads its cell value from the row object.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);
    public delegate object GroupKeyGetterDelegate(object rowObject);
    public delegate string AspectToStringConverterDelegate(object value);
    public delegate string GroupKeyToTitleConverterDelegate(object groupKey);

    public class OLVColumn : ColumnHeader
    {
        private bool _isVisible = true;

        public OLVColumn() { }

        public OLVColumn(string title, string aspectName)
        {
            Text = title;
            AspectName = aspectName;
        }

        /// <summary>Name of a property, field or parameterless method of the row object; dots walk a path ("Client.Name").</summary>
        public string AspectName { get; set; }
        public AspectGetterDelegate AspectGetter { get; set; }
        public string AspectToStringFormat { get; set; }
        public AspectToStringConverterDelegate AspectToStringConverter { get; set; }
        public GroupKeyGetterDelegate GroupKeyGetter { get; set; }
        public GroupKeyToTitleConverterDelegate GroupKeyToTitleConverter { get; set; }
        public bool UseInitialLetterForGroup { get; set; }
        public bool FillsFreeSpace { get; set; }
        public int MinimumWidth { get; set; } = -1;
        public int MaximumWidth { get; set; } = -1;
        public string ToolTipText { get; set; }
        public bool WordWrap { get; set; }
        public bool Sortable { get; set; } = true;
        public IRenderer Renderer { get; set; }

        /// <summary>Hidden columns stay in AllColumns but leave the list's Columns on the next RebuildColumns.</summary>
        public bool IsVisible
        {
            get => _isVisible;
            // This stub rebuilds the owning list as soon as the value changes. In ObjectListView
            // itself, the caller must call RebuildColumns before a changed IsVisible shows.
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                (ListView as ObjectListView)?.RebuildColumns();
            }
        }

        public object GetValue(object rowObject)
        {
            if (rowObject == null) return null;
            if (AspectGetter != null) return AspectGetter(rowObject);
            return string.IsNullOrEmpty(AspectName) ? null : GetAspectByName(rowObject, AspectName);
        }

        public string GetStringValue(object rowObject) => ValueToString(GetValue(rowObject));

        public string ValueToString(object value)
        {
            if (AspectToStringConverter != null) return AspectToStringConverter(value) ?? string.Empty;
            if (value == null || value == DBNull.Value) return string.Empty;
            if (!string.IsNullOrEmpty(AspectToStringFormat)) return string.Format(AspectToStringFormat, value);
            return value.ToString();
        }

        public object GetGroupKey(object rowObject)
        {
            if (GroupKeyGetter != null) return GroupKeyGetter(rowObject);
            if (UseInitialLetterForGroup)
            {
                string text = GetStringValue(rowObject);
                return text.Length == 0 ? string.Empty : char.ToUpperInvariant(text[0]).ToString();
            }
            return GetValue(rowObject);
        }

        public string ConvertGroupKeyToTitle(object groupKey)
        {
            if (GroupKeyToTitleConverter != null) return GroupKeyToTitleConverter(groupKey) ?? string.Empty;
            if (GroupKeyGetter == null && !UseInitialLetterForGroup) return ValueToString(groupKey);
            return groupKey?.ToString() ?? string.Empty;
        }

        public static object GetAspectByName(object rowObject, string aspectName)
        {
            object current = rowObject;
            foreach (string part in aspectName.Split('.'))
            {
                if (current == null) return null;
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
                Type type = current.GetType();
                PropertyInfo property = type.GetProperty(part, flags);
                if (property != null && property.GetIndexParameters().Length == 0) { current = property.GetValue(current, null); continue; }
                FieldInfo field = type.GetField(part, flags);
                if (field != null) { current = field.GetValue(current); continue; }
                MethodInfo method = type.GetMethod(part, flags, null, Type.EmptyTypes, null);
                if (method != null) { current = method.Invoke(current, null); continue; }
                throw new ArgumentException($"'{part}' is not a property, field or method of {type.FullName}", nameof(aspectName));
            }
            return current;
        }
    }
}
