/*
 * Checks how each installable service writes and reads its configuration file, and how the install
 * record JSON is built, updated and trimmed. Every test writes into a temporary folder created
 * with the class instance. xUnit makes one instance per test, so files stay apart, and Dispose
 * deletes the folder recursively. The shared database components supply the connection string, the
 * escaped licensed server name and the database that the services join into names such as
 * SQL01.INST.EHR. The environment supplies the management API address that the files are expected
 * to carry.
 */
using System.Xml;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>The services' configuration files (XML and JSON) and the install record's JSON.</summary>
    public sealed class InstallConfigurationTests : IDisposable
    {
        /// <summary>
        /// Created at construction, and xUnit builds a new instance for each test, so each test
        /// gets its own folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly StandInEnvironment _environment = new("http://mgmt.test/");
        private readonly ConfigurationFileProvider _files = new(new NullLogger());
        /// <summary>
        /// The connection string and the separate fields are both used, and the tests check which
        /// one each writer takes. For example, the instance name joins LicensedServerNameEscaped
        /// and Database, so SQL01.INST and EHR give SQL01.INST.EHR. The Password field must never
        /// appear in Rosetta's arguments.
        /// </summary>
        private readonly DatabaseConnectionComponents _database = new()
        {
            ConnectionString = "Data Source=sql01;Initial Catalog=EHR;User Id=#u;Password=#p", ServerName = "sql01", LicensedServerNameEscaped = "SQL01.INST",
            Database = "EHR", UserId = "apiuser", Password = "S3cret!"
        };

        /// <summary>
        /// The recursive delete removes every file the test wrote, and it runs after each test.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Writes the text under the given name in the test folder and returns the full path, which
        /// the services then take as their configuration file path.
        /// </summary>
        private string Write(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Theory]
        [InlineData("PLSR")]
        [InlineData("RelayClient")]
        [InlineData("IdentityProvider")]
        public void JsonServicesWriteTheirAddressAndConnectionStringAndKeepTheRest(string service)
        {
            // The three JSON-configured services take their dependencies in different orders.
            // These calls need only the environment, so the rest stay null.
            GalraNoService galraNoService = service switch
            {
                "PLSR" => new PlsrService(_environment, null, null),
                "RelayClient" => new RelayClientService(null, null, _environment),
                _ => new IdentityProviderService(null, _environment, null, null)
            };
            // The seed holds a connection string and an unrelated Logging section, so the test can
            // show that the writer replaces the one and keeps the other.
            var path = Write(galraNoService.ConfigurationFileName, "{\"ConnectionStrings\":{\"Main\":\"old\"},\"Logging\":{\"Level\":\"Info\"}}");

            // The before-install write is expected to put the components' full connection string
            // in place of "old", and the update call below overwrites it again.
            galraNoService.WriteToConfigurationFileBeforeInstall(_database, null, path, "name", "site");
            Assert.Equal(_database.ConnectionString, galraNoService.GetConnectionString(path));
            Assert.True(galraNoService.UpdateConnectionStringConfigurationFile("Data Source=sql02", path));

            var json = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("Data Source=sql02", galraNoService.GetConnectionString(path));
            Assert.Equal("http://mgmt.test/", (string)json["MgmtApiUrl"]);
            Assert.Equal("Info", (string)json["Logging"]["Level"]);
            // Only RelayClient is expected to add a HostAddress key; for the other two services
            // the key must stay absent.
            Assert.Equal(service == "RelayClient", json.ContainsKey("HostAddress"));
        }

        [Fact]
        public void XmlServicesAddTheirSettingsAndKeepOneConnectionString()
        {
            // The XML service needs the file provider and the port finder because it writes an
            // ApiListenPort chosen among free ports.
            var update = new UpdateService(new NullLogger(), _files, new PortFinderHelper(), null, _environment, null);
            // The configuration root is empty, so the writer has to create the appSettings and
            // connectionStrings sections itself.
            var path = Write(update.ConfigurationFileName, "<configuration />");

            update.WriteToConfigurationFileBeforeInstall(_database, null, path, "name", "site-1");
            update.UpdateConnectionStringConfigurationFile("Data Source=sql02", path);

            var xml = new XmlDocument();
            xml.Load(path);
            // Returns an appSettings value by key, or null when the key is absent, so a missing
            // setting fails the tuple comparison instead of throwing.
            string Setting(string key) => xml.SelectSingleNode($"/configuration/appSettings/add[@key='{key}']/@value")?.Value;
            Assert.Equal(("site-1", "SQL01.INST.EHR", "http://mgmt.test/", "StandInEnvironment"), (Setting("SiteId"), Setting("InstanceName"), Setting("MgmtApiUrl"), Setting("Environment")));
            // Only a lower bound is checked because the finder passes over ports that are in use.
            Assert.True(int.Parse(Setting("ApiListenPort")) >= 5555);
            // Two writes of a connection string still leave one add element, so the update
            // replaces rather than appends.
            Assert.Equal(1, xml.SelectNodes("/configuration/connectionStrings/add").Count);
            Assert.Equal("Data Source=sql02", update.GetConnectionString(path));
            // GetPortNumber takes the folder, not the file path, and must find the same port that
            // was written.
            Assert.Equal(int.Parse(Setting("ApiListenPort")), update.GetPortNumber(_folder));
        }

        [Fact]
        public void RosettaWritesItsGeneralSectionAndTakesItsArgumentsFromTheServiceFolder()
        {
            var rosetta = new RosettaService(new NullLogger(), _files, new FileSystemProvider(), null, null);
            var path = Write(rosetta.ConfigurationFileName,
                "<configuration><rosettaSection><database><add key=\"Database\" value=\"Data Source=sql01\" /></database><general /></rosettaSection></configuration>");

            // The after-install write fills the existing general section. The database section
            // keeps its seeded value, as the connection string check below shows.
            rosetta.WriteToConfigurationFileAfterInstall(_database, path, "site-1");

            var xml = new XmlDocument();
            xml.Load(path);
            Assert.Equal("SQL01.INST.EHR", xml.SelectSingleNode("//general/add[@key='InstanceName']/@value")?.Value);
            Assert.Equal("site-1", xml.SelectSingleNode("//general/add[@key='SiteId']/@value")?.Value);
            Assert.Equal("Data Source=sql01", rosetta.GetConnectionString(path));

            // Building arguments is expected to throw while the agent options file is missing from
            // the service folder. Once the file is written, the arguments end with its path and
            // leave the password out.
            Assert.Throws<Exception>(() => rosetta.BuildArguments(_database, null, null, _folder));
            Write("Api.agent-options.xml", "<agentOptions />");
            var arguments = rosetta.BuildArguments(_database, null, null, _folder);
            Assert.EndsWith("-agentoptionsfile:" + Path.Combine(_folder, "Api.agent-options.xml"), arguments);
            Assert.DoesNotContain("S3cret!", arguments);
        }

        [Fact]
        public void TheInstallRecordListsThisNodeOnceAndDropsIt()
        {
            // The record is created once and then updated twice for the same node, so the node
            // list must not grow a duplicate: it holds one entry, the machine name.
            var helper = new InstallConfigurationHelper(_environment);
            var request = new ProductVersionRequest { SiteId = "site-1" };
            var edge = new ProductVersionResponse { ProductName = "GalraNo.Api.Edge", ProductVersion = "1.0.0" };
            var record = helper.CreateInstallConfigurationJson(request, edge, _database).ToString();

            record = helper.UpdateInstallConfigurationJson(record, request, edge, _database);
            record = helper.UpdateInstallConfigurationJson(record, request, edge, _database);

            var nexus = JObject.Parse(record)["InstallConfiguration"]["Nexus"];
            Assert.Equal(new[] { Environment.MachineName }, nexus["ApiInstances"][0]["InstalledNodes"].Values<string>());
            Assert.Equal(("site-1", "SQL01.INST.EHR"), ((string)nexus["SiteId"], (string)nexus["InstanceName"]));
            // The registration URI is expected to join the instance name, the Edge product's short
            // name and its version.
            Assert.Contains("/SQL01.INST.EHR.ApiEdge/1.0.0/NexusGateway/", (string)nexus["LbRegistrationUri"]);

            // Removing this node empties InstalledNodes, while the instance entry itself stays in
            // the list.
            var removed = JObject.Parse(helper.RemoveApiNodeFromInstallConfigurationJson(record))["InstallConfiguration"]["Nexus"];
            Assert.Empty(removed["ApiInstances"][0]["InstalledNodes"]);
        }
    }
}
