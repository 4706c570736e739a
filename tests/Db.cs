/*
 * Helpers shared by the test classes. Start builds a DefaultProvider from App.config, optionally
 * under another application name. NewApplication gives a fresh name that keeps each test's rows
 * apart. Count runs one SQL statement on the Search connection string, with values bound to @p0,
 * @p1 and so on. The assembly attribute runs tests one at a time, as they all use the same
 * database.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Search.Data.Tests
{
    /// <summary>Starts the provider from this project's App.config as the example does, and reads
    /// its database directly.</summary>
    static class Db
    {
        public const string File = "tests.db";

        public static DefaultProvider Start(string application = null)
        {
            // A copy, so the application override never changes the shared AppSettings.
            NameValueCollection config = new NameValueCollection(ConfigurationManager.AppSettings);
            if (application != null)
                config["applicationName"] = application;
            DefaultProvider provider = new DefaultProvider();
            provider.Initialize(null, config);
            return provider;
        }

        /// <summary>A new application name, so that each test sees only its own rows.</summary>
        public static string NewApplication()
        {
            return Guid.NewGuid().ToString();
        }

        public static long Count(string sql, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["Search"].ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                // A statement such as DROP TABLE gives null here, which converts to 0.
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
