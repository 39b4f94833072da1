/*
 * Parses and prints template placeholders of the form %TYPE:NAMESPACE.NAME@format%. Parsing runs
 * the data source's regex over a string and builds one instance per match. Type, namespace and
 * name are upper-cased, and the format is kept as written. Equality and hashing use only Name, so
 * dictionary lookups match on the name alone. Type, namespace and format play no part in them. A
 * plain string converts implicitly, and bare names are wrapped in percent signs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace CaldeMex.Docx.Data
{
    [Serializable]
    public class DataItemName
    {
        static Regex cacheRegex = DocumentDataSource.cachedRegex;

        public DataItemName () {}
        public static DataItemName Parse (string name)
        {   
            // Takes the first match only; a string with no placeholder gives an empty array, and
            // indexing it throws IndexOutOfRangeException.
            return ParseLine (name) [0];
        }

        internal static DataItemName Parse (string name, DocumentDataSource dds)
        {                           
            return ParseLine (name, dds) [0];
        }

        public static DataItemName[] ParseLine (string line)
        {
            // The fresh DocumentDataSource is used only to reach the default percent-delimited
            // regex.
            return ParseLine (line, new DocumentDataSource ());
        }

        internal static DataItemName[] ParseLine (string line, DocumentDataSource dds)
        {
            MatchCollection matches = dds.CurrentRegex.Matches (line);
            List<DataItemName> dins = new List<DataItemName> ();
            foreach (Match match in matches) {
                dins.Add (new DataItemName (){
                    Name = match.Groups ["name"].Value.ToUpper (),
                    Namespace = match.Groups ["namespace"].Value.ToUpper (),
                    Type = match.Groups ["type"].Value.ToUpper (),
                    Format = match.Groups ["format"].Value
                });
            }

            return dins.ToArray ();
        }

        public string Type{ get; set; }

        public string Namespace { get; set; }

        public string Name { get; set; }

        public string Format { get; set; }


        [System.Diagnostics.DebuggerStepThrough]
        public override string ToString ()
        {
            StringBuilder sb = new StringBuilder ();
            if (!string.IsNullOrEmpty (Type))
                sb.Append (Type + ":");
            if (!string.IsNullOrEmpty (Namespace))
                sb.Append (Namespace + ".");
            sb.Append (Name);
            if (!string.IsNullOrEmpty (Format))
                sb.Append ("@" + Format);
            return sb.ToString ();
        }


        [System.Diagnostics.DebuggerStepThrough]
        public string ToString (bool includeMarkup, DocumentDataSource dds)
        {
            if (includeMarkup)
                return string.Format ("{1}{0}{2}", ToString (), dds.StartingToken, dds.EndingToken);
            return ToString ();
        }

        public string ToStringWithoutFormat ()
        {
            StringBuilder sb = new StringBuilder ();
            if (!string.IsNullOrEmpty (Type))
                sb.Append (Type + ":");
            if (!string.IsNullOrEmpty (Namespace))
                sb.Append (Namespace + ".");
            sb.Append (Name);
            return sb.ToString ();
        }

        /// <summary>
        /// Hashes the name only, matching Equals; a null Name throws here.
        /// </summary>
        public override int GetHashCode ()
        {
            return Name.GetHashCode () * 3;
        }
        public override bool Equals (object obj)
        {
            // Compares exact runtime types and then Name; passing null throws, because
            // obj.GetType() is called first.
            if (!(obj.GetType () == GetType ()))
                return false;
            return (obj as DataItemName).Name == Name;
        }

        public static implicit operator DataItemName (string str)
        {
            // "Total" becomes "%Total%" and parses to Name "TOTAL"; a string already starting with
            // % is parsed unchanged.
            if (!str.StartsWith ("%"))
                return Parse ("%" + str + "%");
            return Parse (str);
        }
    }
}
