/*
 * Checks how DefaultProvider stores service clients in the SQLite database: their fields, client
 * type and key/value settings, updates, the inputs it refuses, and deletion together with their
 * settings. The constructor starts a provider for a fresh application and saves one service that
 * every client here belongs to. Add builds and saves a client, and Settings counts that client's
 * setting rows by SQL. Values are checked through a newly started provider for the same
 * application, so they must come back from the database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nolics.ORMapper.Base;
using Telerik.Framework.Search;
using Xunit;

namespace Telerik.Search.Data.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own application name
        /// and its own service.
        /// </summary>
        readonly string application = Db.NewApplication();
        readonly DefaultProvider provider;
        readonly IIndexingServiceInfo service;

        public ClientTests()
        {
            provider = Db.Start(application);
            service = provider.CreateService("Site", "*.aspx");
            provider.SaveService(service);
        }

        IServiceClientInfo Add(string name, params string[] settings)
        {
            IServiceClientInfo client = provider.CreateClient(service.ID);
            client.Name = name;
            // Settings come as key/value pairs, so ("depth", "2", "lang", "en") sets two entries;
            // an odd count reads past the end and throws.
            for (int i = 0; i < settings.Length; i += 2)
                client.Settings[settings[i]] = settings[i + 1];
            provider.SaveClient(client);
            return client;
        }

        long Settings(Guid client)
        {
            return Db.Count("SELECT count(*) FROM sf_Search_ClientSettings WHERE ParentID = @p0", client);
        }

        [Fact]
        public void AClientIsSavedAndGotWithItsFieldsSettingsAndService()
        {
            IServiceClientInfo client = provider.CreateClient(service);
            client.Name = "Pages";
            client.Description = "All pages";
            client.ClientType = typeof(StringBuilder);
            client.SettingsControl = "Settings.ascx";
            client.ViewSettingsControl = "View.ascx";
            client.Settings["depth"] = "2";
            client.Settings["lang"] = "en";
            provider.SaveClient(client);

            IServiceClientInfo loaded = Db.Start(application).GetClient(client.ID);
            Assert.Equal(new[] { "Pages", "All pages", "Settings.ascx", "View.ascx" },
                new[] { loaded.Name, loaded.Description, loaded.SettingsControl, loaded.ViewSettingsControl });
            Assert.Equal(typeof(StringBuilder), loaded.ClientType);
            Assert.Equal(new Dictionary<string, string> { { "depth", "2" }, { "lang", "en" } }, loaded.Settings);
            Assert.Equal("Site", loaded.Parent.Name);
            // An empty ID gives null rather than an exception.
            Assert.Null(provider.GetClient(Guid.Empty));
        }

        [Fact]
        public void SavingAgainUpdatesChangedSettingsAndAddsNewOnes()
        {
            IServiceClientInfo client = Add("Pages", "depth", "2", "lang", "en");
            IServiceClientInfo loaded = provider.GetClient(client.ID);
            loaded.Settings["depth"] = "3";
            loaded.Settings["extra"] = "1";
            provider.SaveClient(loaded);

            Assert.Equal(new Dictionary<string, string> { { "depth", "3" }, { "lang", "en" }, { "extra", "1" } },
                Db.Start(application).GetClient(client.ID).Settings);
            // Three rows, not four: saving again updated the depth row in place and added only
            // extra.
            Assert.Equal(3, Settings(client.ID));
        }

        [Fact]
        public void SavingRefusesWhatItCantStore()
        {
            Assert.Throws<ArgumentNullException>(() => provider.SaveClient(null));
            Assert.Throws<NotSupportedException>(() => provider.SaveClient(new PlainItem()));
            Assert.Throws<NotSupportedException>(() => provider.DeleteClient(new PlainItem()));
            Guid id = Add("Pages").ID;
            // A client loaded by one provider can't be saved through another provider started for
            // the same application.
            Assert.Throws<InvalidOperationException>(() => Db.Start(application).SaveClient(provider.GetClient(id)));

            Assert.Throws<LengthException>(() => Add(new string('n', 51)));
            Assert.Throws<LengthException>(() => Add("Docs", new string('k', 51), "v"));
            // Both 51-character saves failed without leaving a row. One client remains, and since
            // Pages has no settings, the zero count also shows that the key from the failed Docs
            // save was not written.
            Assert.Single(provider.GetService(service.ID).ServiceClients);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM sf_Search_ClientSettings WHERE Application = @p0", application));
        }

        [Fact]
        public void DeletingAClientDeletesItsSettings()
        {
            IServiceClientInfo byObject = Add("Pages", "depth", "2"), byId = Add("Docs", "depth", "2");
            provider.DeleteClient(byObject);
            provider.DeleteClient(byId.ID);

            Assert.Null(provider.GetClient(byObject.ID));
            Assert.Null(provider.GetClient(byId.ID));
            Assert.Equal(0, Settings(byObject.ID) + Settings(byId.ID));
            // Deleting an ID whose client is already gone throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => provider.DeleteClient(byId.ID));
        }
    }
}
