using System;
using System.Linq;
using System.Reflection;

namespace Norlania.Library
{
    /// <summary>Caption and sort order under which an enum value is offered to the user.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DataItemOptionAttribute : Attribute
    {
        public string Caption { get; set; }
        public int Order { get; set; } = int.MaxValue;

        /// <summary>The caption of an enum value, or its name when it has none.</summary>
        public static string GetCaption(Enum value)
        {
            return Get(value)?.Caption ?? value.ToString();
        }

        public static DataItemOptionAttribute Get(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttributes(typeof(DataItemOptionAttribute), false).Cast<DataItemOptionAttribute>().FirstOrDefault();
        }
    }
}
