using System.Collections.Generic;

namespace Norlania.DataAccess.DataCommands
{
    /// <summary>
    /// Collects the values of one statement while it is built: as parameters when the statement is
    /// executed, or as escaped literals when its text is asked for (CommandText, ToString).
    /// </summary>
    internal sealed class SqlValues
    {
        private readonly bool _literal;

        public SqlValues(DataCommandFactoryBase factory, bool literal)
        {
            Factory = factory;
            _literal = literal;
        }

        public DataCommandFactoryBase Factory { get; }
        public List<KeyValuePair<string, object>> Parameters { get; } = new List<KeyValuePair<string, object>>();

        public string Add(object value)
        {
            if (_literal)
            {
                return Factory.ConvertToSqlValue(value);
            }
            string name = "@p" + Parameters.Count;
            Parameters.Add(new KeyValuePair<string, object>(name, DataCommandFactoryBase.ToDbValue(value)));
            return name;
        }
    }
}
