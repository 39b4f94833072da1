/*
 * Wraps a template value as a typed item and writes its text into a document XML node. A static
 * registry maps CLR types to DataItem subclasses. ConvertFrom first looks up the value's exact
 * runtime type, then a registered type whose name matches one of the value's interfaces. It builds
 * the matching subclass through a constructor that takes that type, and otherwise falls back to a
 * scalar item made from ToString. ProcessNode sets the item's Name and swaps the placeholder text
 * for the rendered value, so each subclass's ToString decides what reaches the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CaldeMex.Docx.Data
{
    [Serializable]
    public abstract class DataItem
    {
        /// <summary>
        /// Static and shared by every caller: keys are value types, values are the DataItem
        /// subclasses built for them.
        /// </summary>
        static Dictionary<Type, Type> registeredTypes = new Dictionary<Type, Type>();
        /// <summary>
        /// Built-in number, date and string types are registered here, so registering any of them
        /// again throws.
        /// </summary>
        static DataItem()
        {
            RegisterNewType(typeof(int), typeof(NumberDataItem));
            RegisterNewType(typeof(short), typeof(NumberDataItem));
            RegisterNewType(typeof(long), typeof(NumberDataItem));
            RegisterNewType(typeof(decimal), typeof(NumberDataItem));
            RegisterNewType(typeof(double), typeof(NumberDataItem));
            RegisterNewType(typeof(DateTime), typeof(DateDataItem));
            RegisterNewType(typeof(string), typeof(ScalarDataItem));
        }
        public static void RegisterNewType(Type dataType, Type dataItemType)
        {
            // One item class per data type; a second registration for the same type is rejected
            // rather than overwritten.
            if (registeredTypes.ContainsKey(dataType)) 
                throw new ArgumentException("Data type is already registered");
            // Validate dataItemType is derived from DataItem
            for (var impBaseType = dataItemType.BaseType;
                impBaseType != null;
                impBaseType = impBaseType.BaseType)
            {
                // The walk starts at the direct base, so NumberDataItem stops at once on DataItem,
                // while a class whose chain reaches object first is refused.
                if(impBaseType == typeof(object))
                    throw new ArgumentOutOfRangeException("dataItemType should be inherited from DataItem"); 
                if (impBaseType == typeof(DataItem))
                    break;  
            }
            registeredTypes.Add(dataType, dataItemType);
        }
        internal static DataItem ActivateDataItem(object data, Type parameterType, Type dataItemType)
        {
            // The registered data type selects the overload, so an int value reaches
            // NumberDataItem(int) and a DateTime reaches DateDataItem(DateTime).
            var constructor = dataItemType.GetConstructor(new[] { parameterType });
            return constructor.Invoke(new[] { data }) as DataItem;
        }

        internal virtual void ProcessNode(XmlNode node, DataItemName name, DocumentGenerationContext context)
        {
            Name = name;
            // The placeholder is matched without regard to case in its full written form, and the
            // value is HTML-encoded because it goes into InnerXml, where a raw < or & would change
            // the XML.
            node.InnerXml = StringHelper.ReplaceIgnoreCase(node.InnerXml, name.ToString(true, context.RootDataSource), System.Web.HttpUtility.HtmlEncode(this.ToString()));
        }

        public static DataItem ConvertFrom(object data)
        {
            // Null becomes an empty scalar item through the implicit string conversion.
            if (data == null)
                return (DataItem)"";

            if (data is DataItem)
                return data as DataItem;

            Type dataType = null;

            if (registeredTypes.ContainsKey(data.GetType()))
                dataType = data.GetType();

            // Interfaces are compared by type name, which only matters when a registered key is an
            // interface the value implements.
            dataType = dataType ?? registeredTypes.Keys
                .FirstOrDefault(k => data.GetType()
                    .GetInterfaces()
                    .Any(i => i.ToString() == k.ToString()));

            if (dataType != null)
                return ActivateDataItem(data, dataType, registeredTypes[dataType]);

            // Any unregistered value is kept as its ToString text.
            return (ScalarDataItem)(DataItem)data.ToString();
        }

        protected object InnerData { get; set; }

        public virtual DataItemName Name { get; set; }
        /// <summary>
        /// The cast unboxes, so it must name the exact stored type: an item holding an int read as
        /// long throws InvalidCastException.
        /// </summary>
        public T GetAndCast<T>()
        {
            return (T)this.InnerData;
        }

        public static implicit operator DataItem(string text)
        {
            return new ScalarDataItem(text);
        }

        public static implicit operator DataItem(long text)
        {
            return new NumberDataItem(text);
        }

        public static implicit operator DataItem(double text)
        {
            return new NumberDataItem(text);
        }

        public static implicit operator DataItem(decimal text)
        {
            return new NumberDataItem(text);
        }

        public static implicit operator DataItem(DateTime date)
        {
            return new DateDataItem(date);
        }
    }
}
