// Stand-in for the host's Telerik.Framework.Search assembly, which can't be had: the provider base
// class and the service and client contracts that the host hands to DefaultProvider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Provider;

namespace Telerik.Framework.Search
{
    public abstract class IndexDataProvider : ProviderBase
    {
        public abstract string Application { get; }
        public abstract void SetVariable(string name, string value);
        public abstract void SetVariable(string name, string value, bool global);
        public abstract string GetVariable(string name);
        public abstract string GetVariable(string name, bool global);
        public abstract IIndexingServiceInfo CreateService(string name, string searchPattern);
        public abstract void SaveService(IIndexingServiceInfo service);
        public abstract void DeleteService(IIndexingServiceInfo service);
        public abstract void DeleteService(Guid id);
        public abstract IIndexingServiceInfo GetService(Guid id);
        public abstract IList GetServices();
        public abstract IServiceClientInfo CreateClient(Guid serviceId);
        public abstract IServiceClientInfo CreateClient(IIndexingServiceInfo service);
        public abstract void SaveClient(IServiceClientInfo client);
        public abstract void DeleteClient(IServiceClientInfo client);
        public abstract void DeleteClient(Guid id);
        public abstract IServiceClientInfo GetClient(Guid id);
    }

    public interface IIndexingServiceInfo
    {
        Guid ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string SearchPattern { get; set; }
        IList ServiceClients { get; }
    }

    public interface IServiceClientInfo
    {
        Guid ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        Type ClientType { get; set; }
        string SettingsControl { get; set; }
        string ViewSettingsControl { get; set; }
        IDictionary<string, string> Settings { get; }
        IIndexingServiceInfo Parent { get; set; }
    }

    public class ProviderDatabaseUpgradeException : Exception
    {
        public ProviderDatabaseUpgradeException(string name)
            : base("The database of provider '" + name + "' needs an upgrade that this code may not run.")
        {
        }
    }
}
