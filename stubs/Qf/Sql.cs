// Stand-in for part of Nolics.ORMapper.Base, the ORM, which can't be had: the replacement's own
// table mapping, read from the attributes, and the SQL it runs on SQLite through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;

namespace Nolics.ORMapper.Base.Qf
{
    /// <summary>A mapped class's table, its columns by property and its key columns in Ordinal order.</summary>
    internal class TableMap
    {
        private static readonly Dictionary<Type, TableMap> maps = new Dictionary<Type, TableMap>();

        public readonly string Table;
        public readonly Dictionary<string, string> ColumnOf = new Dictionary<string, string>();
        public readonly List<string> Definitions = new List<string>();
        public readonly string[] Keys;

        private TableMap(Type type)
        {
            Table = ((NObjectAttribute)Attribute.GetCustomAttribute(type, typeof(NObjectAttribute))).TableName;
            SortedList<int, string> keys = new SortedList<int, string>();
            foreach (PropertyInfo property in type.GetProperties())
            {
                ValueAttribute value = (ValueAttribute)Attribute.GetCustomAttribute(property, typeof(ValueAttribute));
                if (value == null)
                    continue;
                string column = value.FieldName ?? property.Name;
                ColumnOf[property.Name] = column;
                StringValueAttribute text = value as StringValueAttribute;
                // uniqueidentifier makes Mono.Data.Sqlite give the column back as a Guid.
                Definitions.Add(column + (text == null ? " uniqueidentifier" : text.Length > 0 ? " nvarchar(" + text.Length + ")" : " ntext"));
                NControlPropertyAttribute key = (NControlPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(NControlPropertyAttribute));
                if (key != null)
                    keys.Add(key.Ordinal, column);
            }
            Keys = keys.Values.ToArray();
        }

        public static TableMap Of(Type type)
        {
            lock (maps)
            {
                TableMap map;
                if (!maps.TryGetValue(type, out map))
                    maps[type] = map = new TableMap(type);
                return map;
            }
        }
    }

    internal static class Sql
    {
        public static void CreateTable(SqliteConnection connection, Type type)
        {
            TableMap map = TableMap.Of(type);
            Command(connection, "CREATE TABLE IF NOT EXISTS " + map.Table + " (" + string.Join(", ", map.Definitions)
                + ", PRIMARY KEY (" + string.Join(", ", map.Keys) + "))").ExecuteNonQuery();
        }

        /// <summary>Loads the rows of the type's table whose columns equal the values, each through
        /// the object's own LoadDSData and then LoadedDSData.</summary>
        public static List<IOdbView> Load(Type type, OdbDataProvider provider, ObDataCache cache, string[] columns, object[] values)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SqliteConnection connection = provider.Open())
            using (SqliteDataReader reader = Command(connection, "SELECT * FROM " + TableMap.Of(type).Table + Where(columns, 0), values).ExecuteReader())
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            List<IOdbView> loaded = new List<IOdbView>();
            foreach (Dictionary<string, object> row in rows)
                loaded.Add(((IOdbView)Activator.CreateInstance(type)).LoadDSData(new OdbSerializationLoad(provider, cache, row)));
            foreach (IOdbView view in loaded)
                view.LoadedDSData(null);
            return loaded;
        }

        /// <summary>Writes an object by its state: inserts a new one, deletes a deleted one and updates
        /// a stored one whose columns changed, found by the originals of its key.</summary>
        public static void Save(SqliteConnection connection, IOdbClass obj)
        {
            TableMap map = TableMap.Of(obj.GetType());
            OdbSerializationSave serInfo = new OdbSerializationSave();
            obj.SaveDSData(serInfo);
            string[] columns = serInfo.Values.Keys.ToArray();
            object[] values = serInfo.Values.Values.ToArray();
            object[] key = map.Keys.Select(column => serInfo.Originals[column]).ToArray();
            if (obj.CurrentState == OdbObjectStates.New)
                Command(connection, "INSERT INTO " + map.Table + " (" + string.Join(", ", columns) + ") VALUES ("
                    + string.Join(", ", columns.Select((column, i) => "@p" + i)) + ")", values).ExecuteNonQuery();
            else if (obj.CurrentState == OdbObjectStates.Deleted)
                Command(connection, "DELETE FROM " + map.Table + Where(map.Keys, 0), key).ExecuteNonQuery();
            else if (columns.Any(column => !Equals(serInfo.Values[column], serInfo.Originals[column])))
                Command(connection, "UPDATE " + map.Table + " SET " + string.Join(", ", columns.Select((column, i) => column + " = @p" + i))
                    + Where(map.Keys, columns.Length), values.Concat(key).ToArray()).ExecuteNonQuery();
        }

        private static string Where(string[] columns, int first)
        {
            return columns.Length == 0 ? "" : " WHERE " + string.Join(" AND ", columns.Select((column, i) => column + " = @p" + (first + i)));
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }
    }
}
