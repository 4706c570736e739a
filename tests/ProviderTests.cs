/*
 * Checks starting the provider, its variable store and the data classes. StartTests delete or
 * alter the schema and check three things: the first start creates four sf_Search_ tables and
 * records the assembly build number as the global SchemaVersion, a matching version skips the
 * upgrade, and a missing or unknown connection string stops the start. VariableTests check
 * per-application and global variables and the value length limit. DataClassTests check change
 * notification and the typed box.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration.Provider;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Telerik.Search.Data.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Only the build part of the assembly version is stored as SchemaVersion.
        /// </summary>
        static readonly string Build = typeof(DefaultProvider).Assembly.GetName().Version.Build.ToString();

        static long Tables(string name)
        {
            return Db.Count("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name LIKE @p0", name);
        }

        [Fact]
        public void FirstStartCreatesTheTablesAndRecordsTheSchemaVersion()
        {
            // Without the file this start is the first, so it must create the tables.
            File.Delete(Db.File);
            DefaultProvider provider = Db.Start();
            Assert.Equal("DefaultIndexDataProvider", provider.Name);
            Assert.Equal("Nolics database access.", provider.Description);
            Assert.Equal("/tests", provider.Application);
            Assert.Equal(4, Tables("sf_Search_%"));
            Assert.Equal(Build, provider.GetVariable("SchemaVersion", true));
        }

        [Fact]
        public void TheSameVersionSkipsTheUpgradeAndAnotherUpgradesAgain()
        {
            Db.Start();
            Db.Count("DROP TABLE sf_Search_ClientSettings");
            // This start still finds its own build number and so leaves the dropped table missing;
            // writing 7 then makes the next start see another version.
            Db.Start().SetVariable("SchemaVersion", "7", true);
            Assert.Equal(0, Tables("sf_Search_ClientSettings"));

            DefaultProvider provider = Db.Start();
            // The upgrade ran again and recreated the table.
            Assert.Equal(1, Tables("sf_Search_ClientSettings"));
            Assert.Equal(Build, provider.GetVariable("SchemaVersion", true));
        }

        [Theory]
        [InlineData(null, "connectionStringName")]
        [InlineData("Unknown", "'Unknown'")]
        public void AMissingOrUnknownConnectionStringStopsTheStart(string name, string named)
        {
            // A null value stands for a missing name, and the message must name the setting; an
            // unknown name must appear in quotes.
            NameValueCollection config = new NameValueCollection { { "connectionStringName", name } };
            ProviderException e = Assert.Throws<ProviderException>(() => new DefaultProvider().Initialize(null, config));
            Assert.Contains(named, e.Message);
        }
    }

    public class VariableTests
    {
        [Fact]
        public void VariablesAreKeptPerApplicationAndGlobally()
        {
            // A second GUID serves as a global variable name that no other test uses.
            string application = Db.NewApplication(), name = Db.NewApplication();
            DefaultProvider provider = Db.Start(application);
            provider.SetVariable("greeting", "hello");
            provider.SetVariable("greeting", "bye");
            provider.SetVariable(name, "1", true);

            DefaultProvider again = Db.Start(application), other = Db.Start(Db.NewApplication());
            Assert.Equal("bye", again.GetVariable("greeting"));
            // Setting greeting twice left one row, holding the latest value.
            Assert.Equal(1, Db.Count("SELECT count(*) FROM sf_Search_Variables WHERE Application = @p0", application));
            Assert.Equal("", again.GetVariable("missing"));
            Assert.Equal("", other.GetVariable("greeting"));
            Assert.Equal("1", other.GetVariable(name, true));
            // A global variable is readable from any application, but only with the global flag.
            Assert.Equal("", again.GetVariable(name));
        }

        [Fact]
        public void AValueOverItsLengthIsNotStored()
        {
            DefaultProvider provider = Db.Start(Db.NewApplication());
            provider.SetVariable("v", "kept");
            Assert.Throws<Nolics.ORMapper.Base.LengthException>(() => provider.SetVariable("v", new string('v', 257)));
            Assert.Equal("kept", provider.GetVariable("v"));
        }
    }

    public class DataClassTests
    {
        [Fact]
        public void EachDataClassRaisesPropertyChangedForThePropertySet()
        {
            foreach (INotifyPropertyChanged item in new INotifyPropertyChanged[] { new Variable(), new IndexingServiceInfo(), new IndexingClientInfo(), new ClientSetting() })
            {
                string fired = null;
                item.PropertyChanged += (sender, e) => fired = fired ?? e.PropertyName;
                // Each writable string or Guid property gets a value other than its default. Fired
                // keeps only the first event's name, so a later event from the same set can't hide
                // a wrong one.
                foreach (PropertyInfo property in item.GetType().GetProperties().Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(Guid))))
                {
                    fired = null;
                    property.SetValue(item, property.PropertyType == typeof(string) ? (object)"x" : Guid.NewGuid());
                    Assert.Equal(property.Name, fired);
                }
            }
        }

        [Fact]
        public void TheServicesTypedBoxStandsForTheServicesQuery()
        {
            Assert.Equal(typeof(Services), new Services_TB().ActualType());
        }
    }
}
