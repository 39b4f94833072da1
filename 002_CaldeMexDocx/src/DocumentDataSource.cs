/*
 * Holds placeholder values keyed by DataItemName and owns the placeholder regex. The static
 * constructor builds the regex once with % delimiters, and every instance points CurrentRegex at
 * it. The indexer looks keys up by name alone. A missing key returns the string "N/A", implicitly
 * converted to a DataItem. ConvertFrom builds a source from an object's public properties through
 * reflection.
 */
using System;
using System.Collections.Generic;
using CaldeMex.Docx.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;

namespace CaldeMex.Docx
{
    [Serializable]
    public class DocumentDataSource
    {
        private Dictionary<DataItemName, DataItem> _internalSource = new Dictionary<DataItemName, DataItem>();
        internal Dictionary<DataItemName, DataItem> InternalSource 
        {
            get { return _internalSource; }
            set { _internalSource = value; }
        }

        public DocumentDataSource()
        {
            SourceName = "";
            CurrentRegex = cachedRegex;
        }
        /// <summary>
        /// SourceName is not set here and stays null.
        /// </summary>
        public DocumentDataSource(Dictionary<DataItemName, DataItem> parameters)
        {
            _internalSource = parameters;
            CurrentRegex = cachedRegex;
        }

        public Dictionary<DataItemName, DataItem>.KeyCollection Keys 
        {
            get { return InternalSource.Keys; }
        }

        public DataItem this[DataItemName key]
        {
            get 
            { 
                // Reduces the key to its name and converts it back through the implicit operator,
                // so "TXT:CUST.NAME" is looked up as plain "NAME".
                key = key.Name;
                if (!InternalSource.ContainsKey(key))
                    return "N/A";
                return InternalSource[key];
            }
            set
            {
                // An existing equal key keeps its original key object, and only the value is
                // replaced; the value is then tagged with the key it was stored under.
                InternalSource[key] = value;
                value.Name = key;
            }
        }

        internal string SourceName{ get; set; }

        public static DocumentDataSource ConvertFrom(object o)
        {
            // Returns an existing data source as-is instead of copying it.
            if (o is DocumentDataSource)
                return (o as DocumentDataSource);
            DocumentDataSource ds = new DocumentDataSource();

            foreach (PropertyInfo prop in o.GetType().GetProperties())
            {
                // Each property name becomes an upper-cased key, so a property "Total" is stored
                // as "TOTAL".
                ds[prop.Name] = DataItem.ConvertFrom(GetValue(o, prop.Name));
            }
            return ds;
        }
        public static object GetValue(object value, string propertyName)
        {
            // Indexed properties need arguments to read, so they yield an empty string.
            if (value.GetType().GetProperty(propertyName).GetIndexParameters().Length == 0)
                return value.GetType().GetProperty(propertyName).GetValue(value, null);
            return "";
        }
        internal static Regex cachedRegex = null;
        internal Regex CurrentRegex = null;
        static DocumentDataSource()
        {
            // The pattern takes an optional "type:" prefix and an optional "namespace." prefix.
            // The name is made of letters, digits and underscores. An optional "@format" of non-%
            // characters may follow, and the whole token sits between % signs. Doubled braces
            // escape string.Format.
            cachedRegex = new Regex(string.Format(@"{0}((?<type>[A-Z|a-z|0-9|_]{{1,}}):){{0,1}}((?<namespace>[A-Z|a-z|0-9|_]{{1,}})\.){{0,1}}(?<name>[A-Z|a-z|0-9|_]{{1,}})(@(?<format>([^{0}]){{1,}})){{0,1}}{1}", "%", "%"));
        }
        
        private string _startingToken = "%";
        private string _endingToken = "%";
        public string StartingToken
        {
            get
            {
                return this._startingToken;
            }
            set
            {// Can't change starting token because it will brake the pattern in the RegExp
            }
        }
        public string EndingToken
        {
            get
            {
                return this._endingToken;
            }
            set
            {//Can't change ending token because it will brake the pattern in the RegExp
            }
        }
    }
}
