// Stand-in for the host's Telerik.DataAccess assembly, which can't be had: it registers the mapped
// classes with the ORM replacement, opens it on a connection string from the configuration and
// reads the application name.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Reflection;
using Nolics.ORMapper.Base;

namespace Telerik.DataAccess
{
    public static class DataConnection
    {
        /// <summary>Registers each [NObject] class of the assembly, so that Upgrade creates its table.
        /// The flag's meaning in the host is not known here, and it is not used.</summary>
        public static void Initialize(bool flag, Assembly assembly)
        {
            lock (OdbDataProvider.Classes)
                foreach (Type type in assembly.GetTypes())
                    if (type.IsDefined(typeof(NObjectAttribute), false) && !OdbDataProvider.Classes.Contains(type))
                        OdbDataProvider.Classes.Add(type);
        }
    }

    public static class NolicsHelper
    {
        public static OdbDataProvider SetConnection(string connectionStringName, string name)
        {
            if (string.IsNullOrEmpty(connectionStringName))
                throw new ProviderException("The provider '" + name + "' has no connectionStringName.");
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            if (settings == null || string.IsNullOrEmpty(settings.ConnectionString))
                throw new ProviderException("The connection string '" + connectionStringName + "' of provider '" + name + "' is not in the configuration.");
            return new OdbDataProvider(settings.ConnectionString);
        }
    }

    public static class ApplicationHelper
    {
        public static string GetApplication(NameValueCollection config)
        {
            string application = config["applicationName"];
            return string.IsNullOrEmpty(application) ? "/" : application;
        }
    }
}
