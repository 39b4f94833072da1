using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.Schema
{
    /// <summary>
    /// The database schema shipped with the program (Schema.sql, MariaDB/MySQL): creates the
    /// database of a LocalConfig and every table, column and view the program uses. Every statement
    /// can run again on an existing database.
    /// </summary>
    public static class DatabaseSchema
    {
        private const string ResourceName = "UriosCommon.DatabaseLayer.Schema.Schema.sql";

        public static string Script
        {
            get
            {
                using (Stream stream = typeof(DatabaseSchema).Assembly.GetManifestResourceStream(ResourceName))
                using (var reader = new StreamReader(stream ?? throw new InvalidOperationException("Het databaseschema ontbreekt in UriosCommon.")))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>Creates the configured database when it does not exist yet, then applies the schema to it.</summary>
        public static void Create(LocalConfig config)
        {
            if (config.Backend != DataCommandFactoryBase.DatabaseBackend.MySQL)
                throw new NotSupportedException("Een nieuwe database kan alleen op een MySQL- of MariaDB-server worden aangemaakt.");
            if (!Regex.IsMatch(config.Database ?? string.Empty, "^[A-Za-z0-9_]{1,64}$"))
                throw new ArgumentException(string.Format("'{0}' is geen geldige databasenaam.", config.Database));

            var server = new DataCommandFactory();
            server.SetMySqlConnectionString(DataCommandFactoryBase.BuildMySqlConnectionString(config.ServerName, string.Empty, config.Port, config.UserId, config.Password));
            server.ExecuteCommand("CREATE DATABASE IF NOT EXISTS `" + config.Database + "` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci");

            var factory = new DataCommandFactory();
            config.Init(factory);
            Apply(factory);
        }

        /// <summary>Runs the schema's statements, one by one, on the factory's database.</summary>
        public static void Apply(DataCommandFactoryBase factory)
        {
            if (!factory.IsMySQL)
                throw new NotSupportedException("Het databaseschema is alleen beschikbaar voor MySQL en MariaDB.");
            foreach (string statement in Split(Script))
                factory.ExecuteCommand(statement);
        }

        /// <summary>Splits a script into statements at semicolons outside quotes and comments; comments are left out.</summary>
        public static List<string> Split(string script)
        {
            var statements = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < script.Length; i++)
            {
                char c = script[i];
                if (quote != '\0')
                {
                    current.Append(c);
                    if (c == quote)
                        quote = '\0';
                    else if (c == '\\' && i + 1 < script.Length)
                        current.Append(script[++i]);
                }
                else if (c == '-' && i + 1 < script.Length && script[i + 1] == '-')
                {
                    while (i < script.Length && script[i] != '\n')
                        i++;
                    current.Append('\n');
                }
                else if (c == ';')
                {
                    Add(statements, current);
                }
                else
                {
                    if (c == '\'' || c == '"' || c == '`')
                        quote = c;
                    current.Append(c);
                }
            }
            Add(statements, current);
            return statements;
        }

        private static void Add(List<string> statements, StringBuilder current)
        {
            string statement = current.ToString().Trim();
            if (statement.Length > 0)
                statements.Add(statement);
            current.Clear();
        }
    }
}
