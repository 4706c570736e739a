// Stand-in for part of Nolics.ORMapper.Base, the ORM, which can't be had: the data provider, one
// SQLite database reached through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using Nolics.ORMapper.Base.Qf;

namespace Nolics.ORMapper.Base
{
    public class OdbDataProvider
    {
        /// <summary>The mapped classes, as DataConnection.Initialize registers them.</summary>
        internal static readonly List<Type> Classes = new List<Type>();

        /// <summary>The provider opened last, which serves a query that names none.</summary>
        internal static OdbDataProvider Default;

        private readonly string connectionString;

        internal OdbDataProvider(string connectionString)
        {
            this.connectionString = connectionString;
            Default = this;
        }

        internal SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Creates each missing table of the registered classes.</summary>
        public void Upgrade()
        {
            using (SqliteConnection connection = Open())
                lock (Classes)
                    foreach (Type type in Classes)
                        Sql.CreateTable(connection, type);
        }
    }
}
