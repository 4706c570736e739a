/*
 * Checks how DefaultProvider saves, loads, lists and deletes indexing services, each test class
 * instance working under a fresh application name. PlainItem implements both the service and
 * client interfaces without being an ORM class, so the provider has something it must refuse. Add
 * creates a service through the provider with the pattern *.aspx and saves it. Several checks
 * start a second provider for the same application to read what the first one wrote.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nolics.ORMapper.Base;
using Telerik.Framework.Search;
using Xunit;

namespace Telerik.Search.Data.Tests
{
    /// <summary>A service and a client that are no ORM classes.</summary>
    class PlainItem : IIndexingServiceInfo, IServiceClientInfo
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string SearchPattern { get; set; }
        public IList ServiceClients { get { return null; } }
        public Type ClientType { get; set; }
        public string SettingsControl { get; set; }
        public string ViewSettingsControl { get; set; }
        public IDictionary<string, string> Settings { get { return null; } }
        public IIndexingServiceInfo Parent { get; set; }
    }

    public class ServiceTests
    {
        readonly string application = Db.NewApplication();

        IIndexingServiceInfo Add(DefaultProvider provider, string name)
        {
            IIndexingServiceInfo service = provider.CreateService(name, "*.aspx");
            provider.SaveService(service);
            return service;
        }

        [Fact]
        public void ServicesAreSavedCreatedNewAndEdited()
        {
            DefaultProvider provider = Db.Start(application);
            IIndexingServiceInfo created = Add(provider, "Site");
            // A service built directly, not through CreateService, can be saved once it carries
            // the provider's Application; its ServiceID is used below to load it back.
            IndexingServiceInfo plain = new IndexingServiceInfo { Application = provider.Application, Name = "Docs", SearchPattern = "*.pdf" };
            provider.SaveService(plain);
            IIndexingServiceInfo loaded = provider.GetService(created.ID);
            loaded.Name = "Pages";
            // A service loaded by GetService accepts changes and is saved as an update.
            provider.SaveService(loaded);

            DefaultProvider again = Db.Start(application);
            Assert.Equal("Pages", again.GetService(created.ID).Name);
            Assert.Equal("*.pdf", again.GetService(plain.ServiceID).SearchPattern);
        }

        [Fact]
        public void SavingRefusesWhatItCantStore()
        {
            DefaultProvider provider = Db.Start(application);
            Assert.Throws<ArgumentNullException>(() => provider.SaveService(null));
            Assert.Throws<NotSupportedException>(() => provider.SaveService(new PlainItem()));
            Assert.Throws<NotSupportedException>(() => provider.DeleteService(new PlainItem()));
            IIndexingServiceInfo service = Add(provider, "Site");
            Assert.Equal("Item Belongs to other provider.",
                Assert.Throws<InvalidOperationException>(() => Db.Start(application).SaveService(provider.GetService(service.ID))).Message);

            IIndexingServiceInfo loaded = provider.GetService(service.ID);
            loaded.Name = new string('n', 51);
            Assert.Throws<LengthException>(() => provider.SaveService(loaded));
            // The rejected 51-character name is undone on the object as well, since a failed
            // commit leaves its objects with their changes undone.
            Assert.Equal("Site", loaded.Name);
            Assert.Throws<LengthException>(() => Add(provider, new string('n', 51)));
            // The failed Add wrote nothing, so Site is still the only service.
            Assert.Equal("Site", ((IIndexingServiceInfo)Assert.Single(provider.GetServices())).Name);
        }

        [Fact]
        public void AStoredServiceRefusesChangesOutsideATransactionAndToItsKey()
        {
            DefaultProvider provider = Db.Start(application);
            IIndexingServiceInfo service = Add(provider, "Site");
            // The service just saved refuses a new name, while a service loaded by GetService
            // takes one but refuses a new ID.
            Assert.Throws<InvalidOperationException>(() => service.Name = "Pages");
            IIndexingServiceInfo loaded = provider.GetService(service.ID);
            Assert.Throws<InvalidOperationException>(() => loaded.ID = Guid.NewGuid());
            // A service with no Application can't be saved.
            Assert.Throws<InvalidOperationException>(() => provider.SaveService(new IndexingServiceInfo { Name = "No application" }));
        }

        [Fact]
        public void GetFindsOnlyTheApplicationsOwnServiceWithItsClients()
        {
            DefaultProvider provider = Db.Start(application);
            IIndexingServiceInfo service = Add(provider, "Site");
            IServiceClientInfo client = provider.CreateClient(service);
            provider.SaveClient(client);

            // GetService brings the service's clients with it.
            Assert.Equal(client.ID, ((IServiceClientInfo)Assert.Single(provider.GetService(service.ID).ServiceClients)).ID);
            Assert.Null(Db.Start(Db.NewApplication()).GetService(service.ID));
            Assert.Null(provider.GetService(Guid.Empty));
            // Another application, an empty ID and an unknown ID all give null.
            Assert.Null(provider.GetService(Guid.NewGuid()));
        }

        [Fact]
        public void ListsHoldOnlyTheApplicationsServices()
        {
            DefaultProvider provider = Db.Start(application);
            Add(provider, "Site");
            Add(provider, "Docs");
            Add(Db.Start(Db.NewApplication()), "Other");

            Assert.Equal(new[] { "Docs", "Site" }, provider.GetServices().Cast<IIndexingServiceInfo>().Select(s => s.Name).OrderBy(n => n));
            Db.Start(application);
            Assert.Equal(2, Services.GetResults(application).Count);
            // With null the query spans all applications: at least this test's two services and
            // Other, plus any rows left by earlier tests in the shared database.
            Assert.True(Services.GetResults(null).Count >= 3);
        }

        [Fact]
        public void DeletingAServiceDeletesItsClientsAndTheirSettings()
        {
            DefaultProvider provider = Db.Start(application);
            IIndexingServiceInfo byObject = Add(provider, "Site"), byId = Add(provider, "Docs");
            foreach (IIndexingServiceInfo service in new[] { byObject, byId })
            {
                IServiceClientInfo client = provider.CreateClient(service.ID);
                client.Settings["depth"] = "2";
                provider.SaveClient(client);
            }

            provider.DeleteService(provider.GetService(byObject.ID));
            provider.DeleteService(byId.ID);
            // All three tables are empty for this application, so both delete paths also removed
            // the clients and their settings.
            foreach (string table in new[] { "sf_Search_IndexignService", "sf_Search_IndexignClient", "sf_Search_ClientSettings" })
                Assert.Equal(0, Db.Count("SELECT count(*) FROM " + table + " WHERE Application = @p0", application));
            // Deleting the same ID again throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => provider.DeleteService(byId.ID));
        }
    }
}
