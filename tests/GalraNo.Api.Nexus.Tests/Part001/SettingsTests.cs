/*
 * Checks SettingsFactory against a Settings.xml in a temporary folder. Settings objects are got
 * per type and instance name, changed, stored and saved, then read back by a new factory over the
 * same file. Setting types are generated before each test, and an instance that is changed but
 * never passed to StoreSettingInstance isn't found after a reload. Further tests cover XML
 * round-tripping of an enum, the property trimmer, connection creation from the database setting
 * and cached password, and site ids.
 */
using System.Security;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Data.SqlClient;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part001
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, which Dispose
    /// removes.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("settings").FullName;
        private string File => Path.Combine(_folder, "ServiceManager", "Settings.xml");

        /// <summary>
        /// GetOrCreateSetting hands out objects for interface types, and those types are generated
        /// here before any factory exists.
        /// </summary>
        public SettingsTests() => SettingsTypeGenerator.GenerateSettingTypes();
        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void StoredSettingsOfEachInstanceSurviveARestart()
        {
            var factory = new SettingsFactory(File);
            var installed = factory.GetOrCreateSetting<IInstalledSettings>();
            installed.IsInstalled = true;
            installed.InstallationDirectory = @"D:\Apps";
            // Stored with no instance name, this setting is read back later under the default
            // instance.
            factory.StoreSettingInstance(installed);
            var environment = factory.GetOrCreateSetting<IEnvironmentSettings>("sql01.ehr");
            environment.CurrentEnvironment = "Staging";
            factory.StoreSettingInstance(environment);
            var email = factory.GetOrCreateSetting<IEmailVerification>("sql01.ehr");
            email.InvalidOTPAttemptCount = 2;
            email.InvalidOTPAttemptDate = new DateTime(2024, 5, 6);
            email.VerifiedEmail = "admin@clinic.example";
            factory.StoreSettingInstance(email, "sql01.ehr");
            var database = factory.GetOrCreateSetting<IApiDatabase>("sql01.ehr");
            (database.ServerName, database.Database, database.UserName, database.ProdInstance) = ("SQL01", "EHR", "sa", true);
            // Stored with no instance name, the database setting keeps the sql01.ehr instance it
            // was got for.
            factory.StoreSettingInstance(database);
            // Writes the stored instances to the file that the new factory reads.
            factory.SaveSettings();

            var reloaded = new SettingsFactory(File);

            Assert.Equivalent(new { IsInstalled = true, InstallationDirectory = @"D:\Apps" }, reloaded.GetOrCreateSetting<IInstalledSettings>());
            Assert.Equal("Staging", reloaded.GetOrCreateSetting<IEnvironmentSettings>("sql01.ehr").CurrentEnvironment);
            Assert.Equivalent(new { InvalidOTPAttemptCount = 2, InvalidOTPAttemptDate = new DateTime(2024, 5, 6), VerifiedEmail = "admin@clinic.example" },
                reloaded.GetOrCreateSetting<IEmailVerification>("sql01.ehr"));
            // The password comes back null because it isn't carried through the file.
            Assert.Equivalent(new { ServerName = "SQL01", Database = "EHR", UserName = "sa", ProdInstance = true, Password = (SecureString)null },
                reloaded.GetOrCreateSetting<IApiDatabase>("sql01.ehr"));
            // Nothing was stored for the default instance, so its environment setting is empty.
            Assert.Null(reloaded.GetOrCreateSetting<IEnvironmentSettings>().CurrentEnvironment);
        }

        [Fact]
        public void EachTypeAndInstanceHasOneObjectAndOnlyStoredOnesAreSaved()
        {
            var factory = new SettingsFactory(File);
            var database = factory.GetOrCreateSetting<IApiDatabase>("sql01.ehr");
            database.ServerName = "SQL01";

            // Asking again for the same type and instance returns the same object, while another
            // instance name, or none at all, gives a different one.
            Assert.Same(database, factory.GetOrCreateSetting<IApiDatabase>("sql01.ehr"));
            Assert.NotSame(database, factory.GetOrCreateSetting<IApiDatabase>("sql02.ehr"));
            Assert.NotSame(database, factory.GetOrCreateSetting<IApiDatabase>());

            factory.SaveSettings();
            // The change was made but never stored, so the saved file doesn't hold it.
            Assert.Null(new SettingsFactory(File).GetOrCreateSetting<IApiDatabase>("sql01.ehr").ServerName);
        }

        [Fact]
        public void StoringUnderAnotherInstanceOrFromAPlainObjectStoresACopy()
        {
            var factory = new SettingsFactory(File);
            // An empty instance name is accepted and gives its own object.
            var blank = factory.GetOrCreateSetting<IApiDatabase>(string.Empty);
            blank.ServerName = "SQL01";

            // Storing under a different instance stores and returns a copy, and later changes to
            // that copy don't reach the original.
            var stored = factory.StoreSettingInstance(blank, "sql01.ehr");
            stored.Database = "EHR";

            Assert.NotSame(blank, stored);
            Assert.Same(stored, factory.GetOrCreateSetting<IApiDatabase>("sql01.ehr"));
            Assert.Equal(("SQL01", null), (blank.ServerName, blank.Database));

            // A plain object built with new, not handed out by the factory, is also stored as a
            // copy.
            IFhirEnvironment fhir = new FhirEnvironment { SelectedFhirEnvironment = "QA", SelectedEhrFhirUrl = "https://fhir.example/qa" };
            var storedFhir = factory.StoreSettingInstance(fhir, "sql01.ehr");
            factory.SaveSettings();

            Assert.NotSame(fhir, storedFhir);
            Assert.Equivalent(fhir, new SettingsFactory(File).GetOrCreateSetting<IFhirEnvironment>("sql01.ehr"));
        }

        [Fact]
        public void StoringWithoutAnInstanceNameKeepsTheInstanceTheSettingWasGotFor()
        {
            var factory = new SettingsFactory(File);
            var account = factory.GetOrCreateSetting<IServiceAccount>("sql01.ehr");
            (account.ServiceAccountType, account.ServiceAccountName, account.ServiceAccountDomain) = (1, "svc-api", "CLINIC");

            // Without an instance name, the same object is kept and returned under the instance it
            // was got for.
            Assert.Same(account, factory.StoreSettingInstance(account));
            factory.SaveSettings();

            var reloaded = new SettingsFactory(File);
            Assert.Equivalent(new { ServiceAccountType = 1, ServiceAccountName = "svc-api", ServiceAccountDomain = "CLINIC" },
                reloaded.GetOrCreateSetting<IServiceAccount>("sql01.ehr"));
            // Nothing was stored for the default instance.
            Assert.Null(reloaded.GetOrCreateSetting<IServiceAccount>().ServiceAccountName);
        }

        [Fact]
        public void TheDatabaseConnectionUsesTheCurrentInstanceAndTheCachedPassword()
        {
            var factory = new SettingsFactory(File);
            var database = factory.GetOrCreateSetting<IApiDatabase>("sql01.ehr");
            (database.ServerName, database.Database, database.UserName) = ("SQL01", "EHR", "sa");
            var password = new SecureString();
            password.AppendChar('x');
            // The cache reports sql01.ehr as the current instance and answers every Get with the
            // one-character password.
            var cache = Fake<IVolatileCache>.Of(("InstanceName", _ => "sql01.ehr"), ("Get", _ => password));

            using var connection = (SqlConnection)new ConfigManager().CreateConnection<IApiDatabase>(Fake<ILogger>.Of(), factory, cache);

            // Server, database and user come from the sql01.ehr setting, and the credential's
            // password holds the cache's single character.
            Assert.Equal(("SQL01", "EHR", "sa", 1), (connection.DataSource, connection.Database, connection.Credential.UserId, connection.Credential.Password.Length));
        }

        /// <summary>
        /// An IXmlSerializable that hands reading and writing to SettingsXmlSerializer, used here
        /// to see how an enum property is written.
        /// </summary>
        public class ScheduleSetting : IXmlSerializable
        {
            public DayOfWeek Day { get; set; }
            public XmlSchema GetSchema() => null;
            public void ReadXml(XmlReader reader) => SettingsXmlSerializer.DeserializeSettings(reader, this);
            public void WriteXml(XmlWriter writer) => SettingsXmlSerializer.SerializeSettings(writer, this);
        }

        [Fact]
        public void AnEnumSettingReadsBackByItsName()
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                // The outer element is written here because WriteXml writes only the content, and
                // ReadXml is later given that same element.
                writer.WriteStartElement(nameof(ScheduleSetting));
                new ScheduleSetting { Day = DayOfWeek.Friday }.WriteXml(writer);
                writer.WriteEndElement();
            }
            var read = new ScheduleSetting();

            read.ReadXml(XmlReader.Create(new StringReader(text.ToString())));

            // The enum is written by name, not by number, and read back from that name.
            Assert.Contains("<Day>Friday</Day>", text.ToString());
            Assert.Equal(DayOfWeek.Friday, read.Day);
        }

        /// <summary>
        /// Adds a read-only property that the trimmer must leave alone.
        /// </summary>
        private class NamedDatabase : ApiDatabase
        {
            public string FullName => ServerName + "." + Database;
        }

        [Fact]
        public void TrimmingAChosenDatabaseSkipsItsReadOnlyValues()
        {
            // Whitespace is trimmed from the settable strings, and FullName, which has no setter,
            // is computed from the trimmed values.
            var database = new PropertyTrimmer().Trimmer(new NamedDatabase { ServerName = " SQL01 ", Database = "EHR " });

            Assert.Equal(("SQL01", "EHR", "SQL01.EHR"), (database.ServerName, database.Database, database.FullName));
        }

        [Fact]
        public void ASiteIdDependsOnlyOnServerDatabaseAndGcn()
        {
            var provider = new SiteIdProvider();

            // Server and database names are compared without regard to case, but a different gcn
            // gives a different site id.
            Assert.Equal(provider.GenerateSiteId("SQL01", "EHR", 7), provider.GenerateSiteId("sql01", "ehr", 7));
            Assert.NotEqual(provider.GenerateSiteId("SQL01", "EHR", 7), provider.GenerateSiteId("SQL01", "EHR", 8));
        }
    }
}
