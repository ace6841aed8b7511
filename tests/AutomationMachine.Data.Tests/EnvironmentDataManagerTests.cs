/*
 * xUnit tests that run EnvironmentDataManager against a fresh temporary folder, created in the
 * constructor and deleted in Dispose. Most tests write through one manager and then read through a
 * new one on the same folder, so they check what reached disk rather than what one instance holds
 * in memory. The helpers add environments and write package, layer and collection files straight
 * into an environment's config folders. This lets the tests set any version text and any
 * references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AutomationMachine.Data.Configuration;
using AutomationMachine.Data.DtapComparison;
using AutomationMachine.Data.Exceptions;
using AutomationMachine.Data.Types;
using Xunit;

namespace AutomationMachine.Data.Tests
{
    public class EnvironmentDataManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own Guid-named folder
        /// under the temp path.
        /// </summary>
        private readonly string _share = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public EnvironmentDataManagerTests()
        {
            Directory.CreateDirectory(_share);
        }

        /// <summary>
        /// The recursive delete removes everything the test wrote, including environment folders.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_share, true);
        }

        /// <summary>
        /// Returns the object that was added; later steps use its Id and its Path, so they rely on
        /// the add having filled Path.
        /// </summary>
        private static Environment AddEnvironment(EnvironmentDataManager manager, string name, string prefix, int orderNumber)
        {
            Environment environment = new Environment() { Id = Guid.NewGuid(), Name = name, Prefix = prefix, OrderNumber = orderNumber };
            manager.AddEnvironment(environment);
            return environment;
        }

        /// <summary>
        /// Writes share\env\config\kinds\id.xml, so kind Layer goes into the Layers folder.
        /// XElement ignores null content, which is how a null version leaves out the Version
        /// element entirely. Version text is written as given.
        /// </summary>
        private static void WriteChild(Environment environment, string kind, Guid id, string version, params XElement[] content)
        {
            string folder = Path.Combine(environment.Path, "config", kind + "s");
            Directory.CreateDirectory(folder);
            new XElement(kind, new XElement("Id", id), version == null ? null : new XElement("Version", version), content).Save(Path.Combine(folder, id + ".xml"));
        }

        /// <summary>
        /// Builds a list element, such as Packages, with one child per id, the shape ReadChildren
        /// reads.
        /// </summary>
        private static XElement IdList(string name, string itemName, params Guid[] ids)
        {
            return new XElement(name, ids.Select(id => new XElement(itemName, id)));
        }

        #region settings and servers
        /// <summary>
        /// Checks that the default is 14 days and that saving housekeeping settings leaves the log
        /// setting alone. It also checks that a second save replaces the first instead of adding
        /// another section.
        /// </summary>
        [Fact]
        public void LogFileMaintenanceSettingsDefaultToFourteenDaysAndAreSavedBesideOtherSections()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            Assert.Equal(14, manager.GetLogFileMaintenanceSettings().AmountOfDaysToKeepFiles);

            manager.SaveDataHouseKeepingSettings(new DataHouseKeepingConfiguration() { AmountOfDaysToKeepFiles = 7 });
            Assert.Equal(14, manager.GetLogFileMaintenanceSettings().AmountOfDaysToKeepFiles);

            manager.SaveLogFileMaintenanceSettings(new LogFileMaintenanceConfiguration() { AmountOfDaysToKeepFiles = 20 });
            manager.SaveLogFileMaintenanceSettings(new LogFileMaintenanceConfiguration() { AmountOfDaysToKeepFiles = 30 });

            // A new manager, so the values below come from config.xml.
            EnvironmentDataManager reader = new EnvironmentDataManager(_share);
            Assert.Equal(30, reader.GetLogFileMaintenanceSettings().AmountOfDaysToKeepFiles);
            Assert.Equal(7, reader.GetDataHouseKeepingSettings().AmountOfDaysToKeepFiles);
            string configXml = File.ReadAllText(Path.Combine(_share, "config.xml"));
            // One LogFileMaintenance element after two saves shows the section is replaced, not
            // appended.
            Assert.Single(XDocument.Parse(configXml).Root.Elements("LogFileMaintenance"));
            // No xmlns text anywhere in the file, so no serializer namespace declarations were
            // written.
            Assert.DoesNotContain("xmlns", configXml);
        }

        /// <summary>
        /// All three periods default to 14 and are read back from disk as 5, 6 and 7, each in its
        /// own field.
        /// </summary>
        [Fact]
        public void DataHouseKeepingSettingsKeepThreeRetentionPeriods()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            DataHouseKeepingConfiguration defaults = manager.GetDataHouseKeepingSettings();
            Assert.Equal(new[] { 14, 14, 14 }, new[] { defaults.AmountOfDaysToKeepFiles, defaults.AmountOfDaysToKeepRawAppReportData, defaults.AmountOfDaysToKeepRawUserReportData });

            manager.SaveDataHouseKeepingSettings(new DataHouseKeepingConfiguration() { AmountOfDaysToKeepFiles = 5, AmountOfDaysToKeepRawAppReportData = 6, AmountOfDaysToKeepRawUserReportData = 7 });

            DataHouseKeepingConfiguration settings = new EnvironmentDataManager(_share).GetDataHouseKeepingSettings();
            Assert.Equal(new[] { 5, 6, 7 }, new[] { settings.AmountOfDaysToKeepFiles, settings.AmountOfDaysToKeepRawAppReportData, settings.AmountOfDaysToKeepRawUserReportData });
        }

        /// <summary>
        /// Servers are duplicates when their URL hosts match ignoring case, whatever the scheme,
        /// port or path. A duplicate add is dropped without an exception.
        /// </summary>
        [Fact]
        public void AmServersAreUniqueByHostAndEditedInPlace()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            Guid alpha = Guid.NewGuid();
            Guid beta = Guid.NewGuid();
            manager.AddAmServer(new AmServer() { Id = alpha, Url = "http://alpha:8080/am" });
            manager.AddAmServer(new AmServer() { Id = beta, Url = "http://beta/am" });
            // ALPHA matches the host alpha despite the other scheme, port and path, so only alpha
            // and beta remain.
            manager.AddAmServer(new AmServer() { Id = Guid.NewGuid(), Url = "https://ALPHA/other" });
            Assert.Equal(new[] { alpha, beta }, manager.GetAmServers().Select(s => s.Id));

            // The edit goes by Id; alpha keeps its first place and gets the new URL.
            manager.EditAmServer(new AmServer() { Id = alpha, Url = "http://gamma/am" });

            List<AmServer> servers = new EnvironmentDataManager(_share).GetAmServers();
            Assert.Equal(new[] { alpha, beta }, servers.Select(s => s.Id));
            Assert.Equal("http://gamma/am", servers[0].Url);
            XElement stored = XDocument.Load(Path.Combine(_share, "config.xml")).Root.Element("AmServers").Element("AmServer");
            // On disk, the URL is stored under the Address element, not Url.
            Assert.Equal("http://gamma/am", stored.Element("Address").Value);

            manager.DeleteAmServer(alpha);
            Assert.Equal(new[] { beta }, manager.GetAmServers().Select(s => s.Id));

            // A hand-written entry whose Id is not a Guid is put first. The next add of BETA must
            // still be refused, and the broken entry must not appear in GetAmServers.
            XDocument document = XDocument.Load(Path.Combine(_share, "config.xml"));
            document.Root.Element("AmServers").AddFirst(new XElement("AmServer", new XElement("Id", "broken"), new XElement("Url", "http://delta/am")));
            document.Save(Path.Combine(_share, "config.xml"));
            manager.AddAmServer(new AmServer() { Id = Guid.NewGuid(), Url = "http://BETA/other" });
            Assert.Equal(new[] { beta }, manager.GetAmServers().Select(s => s.Id));
        }
        #endregion

        #region environments
        /// <summary>
        /// Environments read back sorted by OrderNumber, not by add order: Test, with 2, was added
        /// before Development, with 1, but reads second.
        /// </summary>
        [Fact]
        public void EnvironmentsAreAddedReadInOrderEditedRefreshedAndDeleted()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            Environment test = AddEnvironment(manager, "Test", "TST", 2);
            Environment development = AddEnvironment(manager, "Development", "DEV", 1);

            EnvironmentDataManager reader = new EnvironmentDataManager(_share);
            Assert.Equal(new[] { "Development", "Test" }, reader.Environments.Select(e => e.Name));
            Assert.Equal(new[] { "DEV", "TST" }, reader.Environments.Select(e => e.Prefix));

            // Because of that order, index 1 is Test. The rename is saved by id through the
            // reader, then pulled into the first manager by RefreshEnvironment with Guid.Empty as
            // the chain id.
            reader.Environments[1].Name = "Acceptance";
            reader.EditEnvironment(test.Id);
            manager.RefreshEnvironment(test.Id, Guid.Empty);
            Assert.Equal("Acceptance", manager.Environments.Single(e => e.Id == test.Id).Name);

            // Deleting by id must remove the folder whose Path was set when the environment was
            // added.
            reader.DeleteEnvironment(development.Id);
            Assert.False(Directory.Exists(development.Path));
            Assert.Equal(new[] { test.Id }, new EnvironmentDataManager(_share).Environments.Select(e => e.Id));
        }

        /// <summary>
        /// Names and prefixes must be non-empty and unique ignoring case. A prefix containing a dot
        /// is refused with a plain Exception that carries a fixed message, and edits face the same
        /// checks.
        /// </summary>
        [Fact]
        public void InvalidEnvironmentsAreRefused()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            AddEnvironment(manager, "Development", "DEV", 1);
            Environment test = AddEnvironment(manager, "Test", "TST", 2);

            Assert.Throws<NoNullOrEmptyValueAllowed>(() => AddEnvironment(manager, "", "ACC", 3));
            Assert.Throws<ObjectAlreadyExistsException>(() => AddEnvironment(manager, "development", "ACC", 3));
            Assert.Throws<NoNullOrEmptyValueAllowed>(() => AddEnvironment(manager, "Acceptance", "", 3));
            // dev clashes with DEV, so prefix uniqueness ignores case.
            Assert.Throws<ObjectAlreadyExistsException>(() => AddEnvironment(manager, "Acceptance", "dev", 3));
            // Assert.Throws demands the exact type, so this must be a plain Exception, not a
            // subclass.
            Exception illegal = Assert.Throws<Exception>(() => AddEnvironment(manager, "Acceptance", "A.C", 3));
            Assert.Equal("Prefix contains illegal characters.", illegal.Message);

            // The edit goes by id, so the changed name and prefix on the test object are what get
            // checked; both edits must be refused.
            test.Name = "DEVELOPMENT";
            Assert.Throws<ObjectAlreadyExistsException>(() => manager.EditEnvironment(test.Id));
            test.Name = "Test";
            test.Prefix = "Dev";
            Assert.Throws<ObjectAlreadyExistsException>(() => manager.EditEnvironment(test.Id));
            // A fresh reader still sees two environments, so the refused adds and edits wrote
            // nothing.
            Assert.Equal(2, new EnvironmentDataManager(_share).Environments.Count);
        }

        /// <summary>
        /// Letters, digits, hyphens and underscores pass, while blanks or an inner space fail. An
        /// existing prefix fails unless the id passed is that environment's own.
        /// </summary>
        [Fact]
        public void ValidateEnvironmentPrefixChecksEmptinessCharactersAndUniqueness()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            Environment development = AddEnvironment(manager, "Development", "DEV", 1);

            Assert.True(manager.ValidateEnvironmentPrefix("Acc-1_b", Guid.NewGuid(), true));
            Assert.False(manager.ValidateEnvironmentPrefix("   ", Guid.NewGuid(), true));
            Assert.False(manager.ValidateEnvironmentPrefix("A C", Guid.NewGuid(), true));
            Assert.False(manager.ValidateEnvironmentPrefix("DEV", Guid.NewGuid(), false));
            Assert.True(manager.ValidateEnvironmentPrefix("DEV", development.Id, false));
        }

        /// <summary>
        /// The copy must carry config and scripts but not logging or systems, set the missing
        /// collection version to 1, write the target's own name and prefix, and add the target to
        /// the manager.
        /// </summary>
        [Fact]
        public void CopyEnvironmentFilesCorrectsVersionsSkipsFoldersAndAddsTheTarget()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            Environment source = AddEnvironment(manager, "Source", "SRC", 1);
            Guid package = Guid.NewGuid();
            Guid layer = Guid.NewGuid();
            Guid collection = Guid.NewGuid();
            WriteChild(source, "Package", package, "3");
            WriteChild(source, "Layer", layer, "2", IdList("Packages", "PackageId", package));
            // With no Version element, the source collection reads as version 1 flagged incorrect.
            WriteChild(source, "Collection", collection, null, IdList("Layers", "LayerId", layer));
            foreach (string folder in new[] { "logging", "systems", "scripts" })
            {
                Directory.CreateDirectory(Path.Combine(source.Path, folder));
                File.WriteAllText(Path.Combine(source.Path, folder, "file.txt"), folder);
            }

            Environment target = new Environment() { Id = Guid.NewGuid(), Name = "Target", Prefix = "TGT", OrderNumber = 2 };
            manager.CopyEnvironmentFiles(source.Id, target);

            string targetPath = Path.Combine(_share, target.Id.ToString());
            // The copy writes the Version element out as 1.
            Assert.Equal("1", XDocument.Load(Path.Combine(targetPath, "config", "Collections", collection + ".xml")).Root.Element("Version").Value);
            Assert.True(File.Exists(Path.Combine(targetPath, "scripts", "file.txt")));
            Assert.False(File.Exists(Path.Combine(targetPath, "logging", "file.txt")));
            Assert.False(File.Exists(Path.Combine(targetPath, "systems", "file.txt")));
            // Environment does not override Equals, so Contains checks that the manager holds this
            // very instance.
            Assert.Contains(target, manager.Environments);

            Environment copy = new EnvironmentDataManager(_share).ReadEnvironment(target.Id, true);
            Assert.Equal(new[] { "Target", "TGT" }, new[] { copy.Name, copy.Prefix });
            // Once written, the version reads back as correct.
            Assert.True(copy.Collections.Single().Version.VersionNumberIsCorrectInXml);
            // Package version 3 survives, and the collection, layer and package links still
            // resolve in the copy.
            Assert.Equal(3, copy.Collections.Single().Layers.Single().Layer.Packages.Single().Package.Version.Number);

            // The prefix src matches SRC ignoring case, so the copy is refused.
            Assert.Throws<ObjectAlreadyExistsException>(() => manager.CopyEnvironmentFiles(source.Id, new Environment() { Id = Guid.NewGuid(), Name = "Other", Prefix = "src" }));
        }

        [Fact]
        public void CompareEnvironmentVersionsGoesByVersionNumber()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            // Three environments at versions 2, 2 and 3.
            foreach (int number in new[] { 2, 2, 3 })
            {
                // The names and prefixes use the count before each add, giving E0, E1 and E2.
                manager.AddEnvironment(new Environment() { Id = Guid.NewGuid(), Name = "E" + manager.Environments.Count, Prefix = "E" + manager.Environments.Count, Version = new AMVersion() { Number = number } });
            }

            // Every OrderNumber is 0 here, so sorting by name gives a known order.
            List<Environment> environments = new EnvironmentDataManager(_share).Environments.OrderBy(e => e.Name).ToList();
            // E0 and E1 share version 2, so they compare true; E0 and E2 differ and compare false.
            Assert.True(manager.CompareEnvironmentVersions(environments[0], environments[1]));
            Assert.False(manager.CompareEnvironmentVersions(environments[0], environments[2]));
        }
        #endregion

        #region comparison
        /// <summary>
        /// Ids shared by both sides in GetComparedDifferences; the asserts print positions in these
        /// arrays with Array.IndexOf.
        /// </summary>
        private readonly Guid[] _packages = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
        private readonly Guid[] _layers = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
        private readonly Guid[] _variables = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
        private readonly Guid _collection = Guid.NewGuid();

        // The source holds package 0, 1 (version 2) and 2, layer 0 (version 2) over them, layers 1 and 2, and
        // the collection (version 2) over the layers with variables 0 and 1. The target holds packages 0, 1
        // and 3, layer 0 over them, layers 1 and 3, and the collection over them with variables 1 and 2.
        private void GetComparedDifferences(out List<IAMVersionObject> sourceObjects, out List<IAMVersionObject> targetObjects)
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            Environment source = AddEnvironment(manager, "Source", "SRC", 1);
            Environment target = AddEnvironment(manager, "Target", "TGT", 2);
            foreach (Environment environment in new[] { source, target })
            {
                bool isSource = environment == source;
                // The index each side holds alone: 2 for the source and 3 for the target.
                int only = isSource ? 2 : 3;
                WriteChild(environment, "Package", _packages[0], "1");
                WriteChild(environment, "Package", _packages[1], isSource ? "2" : "1");
                WriteChild(environment, "Package", _packages[only], "1");
                // Layer 0 lists packages 0, 1 and the side's own package, in that order.
                WriteChild(environment, "Layer", _layers[0], isSource ? "2" : "1", IdList("Packages", "PackageId", _packages[0], _packages[1], _packages[only]));
                WriteChild(environment, "Layer", _layers[1], "1");
                WriteChild(environment, "Layer", _layers[only], "1");
                // Values are the prefix plus the index, for example SRC1 and TGT1, so a compared
                // variable shows both sides.
                WriteChild(environment, "Collection", _collection, isSource ? "2" : "1", IdList("Layers", "LayerId", _layers[0], _layers[1], _layers[only]),
                    new XElement("OverriddenVariables", new[] { isSource ? 0 : 1, isSource ? 1 : 2 }.Select(v => new XElement("OverriddenVariable", new XElement("Id", _variables[v]), new XElement("Value", environment.Prefix + v)))));
            }
            // Fills both lists from the two environment ids.
            manager.GetDifferences(source.Id, target.Id, out sourceObjects, out targetObjects);
        }

        /// <summary>
        /// Each list holds the collection, layer 0 and package 1, which differ in version, plus the
        /// layer and package only that side has. Layer 1 and package 0 are the same on both sides
        /// and are left out. Types come back ordered as collection, then layers, then packages,
        /// while ids within a type are compared after sorting.
        /// </summary>
        [Fact]
        public void GetDifferencesReturnsWhatTheOtherSideLacksOrHoldsAtAnotherVersion()
        {
            List<IAMVersionObject> sourceObjects;
            List<IAMVersionObject> targetObjects;
            GetComparedDifferences(out sourceObjects, out targetObjects);

            Assert.Equal(new[] { "Collection", "Layer", "Layer", "Package", "Package" }, sourceObjects.Select(o => o.GetType().Name));
            Assert.Equal(new[] { _collection, _layers[0], _layers[2], _packages[1], _packages[2] }.OrderBy(id => id), sourceObjects.Select(o => o.Id).OrderBy(id => id));
            Assert.Equal(new[] { "Collection", "Layer", "Layer", "Package", "Package" }, targetObjects.Select(o => o.GetType().Name));
            Assert.Equal(new[] { _collection, _layers[0], _layers[3], _packages[1], _packages[3] }.OrderBy(id => id), targetObjects.Select(o => o.Id).OrderBy(id => id));
        }

        [Fact]
        public void CollectionsFromGetDifferencesCompareTheirVariablesLayersAndPackages()
        {
            List<IAMVersionObject> sourceObjects;
            List<IAMVersionObject> targetObjects;
            GetComparedDifferences(out sourceObjects, out targetObjects);
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            Collection source = sourceObjects.OfType<Collection>().Single();
            Collection target = targetObjects.OfType<Collection>().Single();

            // Variable 0, only in the source, is Added and prints an empty target value; variable
            // 1 is Changed from SRC1 to TGT1; variable 2, only in the target, is Removed with an
            // empty source value.
            Assert.Equal(new[] { "0 Added SRC0 ", "1 Changed SRC1 TGT1", "2 Removed  TGT2" },
                manager.GetOverriddenValues(source, target).Select(v => string.Format("{0} {1} {2} {3}", Array.IndexOf(_variables, v.Item.Id), v.Comparison, v.SourceValue, v.TargetValue)));
            // Layer 0 is Different, layer 1 is the same on both sides and does not appear, layer 2
            // is Added and layer 3 is Removed.
            Assert.Equal(new[] { "0 Different", "2 Added", "3 Removed" },
                manager.CompareCollectionLayers(source, target).Select(l => string.Format("{0} {1}", Array.IndexOf(_layers, l.Item.Layer.Id), l.Comparison)));
            // Layers[0] on each side is layer 0 because it is listed first in the collection file.
            // Within it, package 1 is Different and package 0 does not appear.
            Assert.Equal(new[] { "1 Different", "2 Added", "3 Removed" },
                manager.CompareLayerPackages(source.Layers[0].Layer, target.Layers[0].Layer).Select(p => string.Format("{0} {1}", Array.IndexOf(_packages, p.Item.Package.Id), p.Comparison)));
        }
        #endregion

        #region dtap chains and licence
        /// <summary>
        /// Adding a chain copies AppReport_Default.xml from the share root to
        /// DTAP\chainid_AppReport.xml. The chain is then read, edited and deleted through another
        /// manager, by id.
        /// </summary>
        [Fact]
        public void DtapChainsAreAddedWithTheirReportFileReadEditedAndDeleted()
        {
            File.WriteAllText(Path.Combine(_share, "AppReport_Default.xml"), "<AppReport />");
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            Environment development = AddEnvironment(manager, "Development", "DEV", 1);
            Environment test = AddEnvironment(manager, "Test", "TST", 2);
            DtapChain chain = new DtapChain() { Id = Guid.NewGuid(), Name = "Main", Description = "Main chain" };
            chain.Environments.Add(development);
            chain.Environments.Add(test);
            manager.AddDtapChain(chain);
            string reportFile = Path.Combine(_share, "DTAP", chain.Id + "_AppReport.xml");
            Assert.Equal("<AppReport />", File.ReadAllText(reportFile));

            EnvironmentDataManager reader = new EnvironmentDataManager(_share);
            DtapChain read = Assert.Single(reader.DtapChains);
            Assert.Equal(new[] { development.Id, test.Id }, read.Environments.Select(e => e.Id));
            Environment acceptance = AddEnvironment(reader, "Acceptance", "ACC", 3);
            // RefreshEnvironment with a chain id leaves the chain already read unchanged, even for
            // the new Acceptance, while the manager's own list gains it.
            reader.RefreshEnvironment(development.Id, chain.Id);
            reader.RefreshEnvironment(acceptance.Id, chain.Id);
            Assert.Equal(new[] { development.Id, test.Id }, read.Environments.Select(e => e.Id));
            Assert.Equal(new[] { development.Id, test.Id, acceptance.Id }, reader.Environments.Select(e => e.Id));
            // read is the reader's own chain instance; it is renamed in memory and saved by id.
            read.Name = "Renamed";
            reader.EditDtapChain(chain.Id);
            Assert.Equal("Renamed", new EnvironmentDataManager(_share).DtapChains.Single().Name);

            // Deleting removes both the chain file and its report copy.
            reader.DeleteDtapChain(chain.Id);
            Assert.False(File.Exists(Path.Combine(_share, "DTAP", chain.Id + ".xml")));
            Assert.False(File.Exists(reportFile));
            // An empty chain name is refused, as with environments.
            Assert.Throws<NoNullOrEmptyValueAllowed>(() => reader.AddDtapChain(new DtapChain() { Id = Guid.NewGuid(), Name = "" }));
        }

        /// <summary>
        /// Each call overwrites License.xml, so the second content wins; a missing source throws
        /// FileNotFoundException.
        /// </summary>
        [Fact]
        public void ApplyLicenseCopiesTheFileToTheShare()
        {
            EnvironmentDataManager manager = new EnvironmentDataManager(_share);
            string licensePath = Path.Combine(_share, "incoming.xml");
            File.WriteAllText(licensePath, "<License>first</License>");
            manager.ApplyLicense(licensePath);
            File.WriteAllText(licensePath, "<License>second</License>");
            manager.ApplyLicense(licensePath);

            Assert.Equal("<License>second</License>", File.ReadAllText(Path.Combine(_share, "License.xml")));
            Assert.Throws<FileNotFoundException>(() => manager.ApplyLicense(Path.Combine(_share, "missing.xml")));
        }
        #endregion
    }
}
