/*
 * Keeps environment and DTAP chain data for a file share in memory and writes every change back to
 * disk. Environments live in one folder per id, chains in XML files under the DTAP folder, and
 * retention settings and the server list in a shared config.xml. Both constructors read
 * Environments before DtapChains, because each chain's members are resolved by looking their ids
 * up in the loaded Environments list. Each method that touches config.xml loads the file again,
 * changes one child of the root and saves the whole document, so nothing about that file is cached
 * between calls. The comparison methods at the end diff two environments, collections or layers by
 * id and version, and wrap each difference in one of the nested types together with a
 * DtapComparison value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using AutomationMachine.Data.Configuration;
using AutomationMachine.Data.DtapComparison;
using AutomationMachine.Data.Exceptions;
using AutomationMachine.Data.Types;

namespace AutomationMachine.Data
{
    public sealed class EnvironmentDataManager : DataManager
    {
        /// <summary>
        /// Name of the root child in config.xml that holds the serialized log-file maintenance
        /// settings; the reader and the saver both use it.
        /// </summary>
        private string _logFileMaintenanceRootElementName = "LogFileMaintenance";
        private string _dataHouseKeepingRootElementName = "DataHouseKeeping";
        private const string AmServersRootElementName = "AmServers";
        private const string AmServerElementName = "AmServer";
        private const string IdElementName = "Id";
        /// <summary>
        /// Default for every retention field, used when config.xml, its root or the section is
        /// missing or reading throws; for example, a share without config.xml yields 14 days in
        /// each field.
        /// </summary>
        private int _defaultAmountOfDays = 14;

        /// <summary>
        /// Loads config.xml from the share on every call, so a save always writes over the latest
        /// file contents rather than a cached copy.
        /// </summary>
        private XDocument GetConfigurationDocument()
        {
            return XmlUtilities.GetNewOrExistingDocument(
                GetConfigurationXmlPath(),
                "Configuration");
        }

        /// <summary>
        /// The share and file name are joined with a backslash, giving a Windows-style path; for
        /// example, a share of C:\am gives C:\am\config.xml.
        /// </summary>
        private string GetConfigurationXmlPath()
        {
            return string.Format(@"{0}\config.xml", AMFileShare);
        }

        /// <summary>
        /// Starts from the defaults and replaces them only when config.xml exists, loads and has a
        /// LogFileMaintenance child. A successful read replaces the whole object, so the defaults
        /// do not fill fields missing from the file. Any exception is swallowed, and the 14-day
        /// defaults are returned instead.
        /// </summary>
        public LogFileMaintenanceConfiguration GetLogFileMaintenanceSettings()
        {
            string fileName = GetConfigurationXmlPath();
            LogFileMaintenanceConfiguration logFileMaintenanceSettings = new LogFileMaintenanceConfiguration();
            logFileMaintenanceSettings.AmountOfDaysToKeepFiles = _defaultAmountOfDays;
 
            if (!File.Exists(fileName))
            {
                return logFileMaintenanceSettings;
            }

            try
            {
                XDocument xDocument = XDocument.Load(fileName);
                // The null-conditional on Root lets a rootless document fall through to the
                // defaults instead of throwing.
                XElement configurationFileElement = xDocument.Root?.Element(_logFileMaintenanceRootElementName);
                if (configurationFileElement != null)
                {
                    // Only the first child of the section is read, which matches the saver: it
                    // writes the serialized object as the section's single child.
                    logFileMaintenanceSettings = (LogFileMaintenanceConfiguration)DeserializeXElementToObject(
                        configurationFileElement.Elements().FirstOrDefault(),
                        typeof(LogFileMaintenanceConfiguration));
                }
            }
            catch (Exception)
            {
            }

            return logFileMaintenanceSettings;
        }

        /// <summary>
        /// Rewrites only the LogFileMaintenance section of config.xml and leaves the root's other
        /// children in place.
        /// </summary>
        public void SaveLogFileMaintenanceSettings(LogFileMaintenanceConfiguration logFileMaintenanceSettings)
        {
            XDocument configXml = GetConfigurationDocument();

            if (configXml.Root == null)
                throw new XmlException("Root element is missing");

            // Removing the old section first keeps exactly one section, so the reader's Element
            // lookup, which takes the first match, finds the new values.
            configXml.Root.Element(_logFileMaintenanceRootElementName)?.Remove();

            configXml.Root.Add(new XElement(_logFileMaintenanceRootElementName, SerializeObjectToXElement(logFileMaintenanceSettings)));

            configXml.Save(GetConfigurationXmlPath());
        }

        /// <summary>
        /// Follows the same pattern as the log-file reader, with three retention fields set to 14
        /// days each. Those defaults survive only when the file, root or section is missing or
        /// reading throws, because a successful read replaces the whole object.
        /// </summary>
        public DataHouseKeepingConfiguration GetDataHouseKeepingSettings()
        {
            string fileName = GetConfigurationXmlPath();
            DataHouseKeepingConfiguration dataHouseKeepingSettings = new DataHouseKeepingConfiguration();
            dataHouseKeepingSettings.AmountOfDaysToKeepFiles = _defaultAmountOfDays;
            dataHouseKeepingSettings.AmountOfDaysToKeepRawAppReportData = _defaultAmountOfDays;
            dataHouseKeepingSettings.AmountOfDaysToKeepRawUserReportData = _defaultAmountOfDays;

            if (!File.Exists(fileName))
            {
                return dataHouseKeepingSettings;
            }

            try
            {
                XDocument xDocument = XDocument.Load(fileName);
                XElement configurationFileElement = xDocument.Root?.Element(_dataHouseKeepingRootElementName);
                if (configurationFileElement != null)
                {
                    dataHouseKeepingSettings = (DataHouseKeepingConfiguration)DeserializeXElementToObject(
                        configurationFileElement.Elements().FirstOrDefault(),
                        typeof(DataHouseKeepingConfiguration));
                }
            }
            catch (Exception)
            {
            }

            return dataHouseKeepingSettings;
        }

        /// <summary>
        /// Mirrors the log-file saver for the DataHouseKeeping section; removing before adding
        /// keeps a single section whose first child the reader deserializes.
        /// </summary>
        public void SaveDataHouseKeepingSettings(DataHouseKeepingConfiguration dataHouseKeepingSettings)
        {

            XDocument configXml = GetConfigurationDocument();

            if (configXml.Root == null)
                throw new XmlException("Root element is missing");

            configXml.Root.Element(_dataHouseKeepingRootElementName)?.Remove();

            configXml.Root.Add(new XElement(_dataHouseKeepingRootElementName, SerializeObjectToXElement(dataHouseKeepingSettings)));

            configXml.Save(GetConfigurationXmlPath());
        }

        /// <summary>
        /// Returns a new list on every call, built from each AmServer element under AmServers in
        /// config.xml. A missing root or section gives an empty list, and any failure while loading
        /// the document is swallowed into the same empty result.
        /// </summary>
        public List<AmServer> GetAmServers()
        {
            List<AmServer> amServers = new List<AmServer>();
            try
            {
                XElement configurationRootElement = GetConfigurationDocument().Root;
                List<AmServer> amServersList = configurationRootElement?.Element(AmServersRootElementName)?.Elements(AmServerElementName)
                    .Select(e =>
                    {
                        try
                        {
                            AmServer amServer = (AmServer)DeserializeXElementToObject(e, typeof(AmServer));
                            // Address is copied from Url after reading, the same way the add and
                            // edit methods set it before writing.
                            amServer.Address = amServer.Url;
                            return amServer;
                        }
                        catch (Exception)
                        {
                            // An entry that cannot be read is left out; the other servers are still
                            // returned.
                            return null;
                        }
                    }).Where(amServer => amServer != null).ToList();
                // amServersList is null when the root or the AmServers element is missing, because
                // the null-conditional chain stops before Select.
                if (amServersList != null && amServersList.Any())
                {
                    amServers.AddRange(amServersList);
                }
            }
            catch (Exception)
            {
            }

            return amServers;
        }

        /// <summary>
        /// A server counts as a duplicate when its Uri host equals a stored one ignoring case,
        /// whatever else in the Uri differs. A duplicate is dropped without an error or a return
        /// value, so callers cannot tell whether anything was added.
        /// </summary>
        public void AddAmServer(AmServer server)
        {
            if (!GetAmServers().Any(s => s.Uri.Host.Equals(server.Uri.Host, StringComparison.InvariantCultureIgnoreCase)))
            {
                server.Address = server.Url;
                XDocument document = GetConfigurationDocument();
                // A document with no root is not written, and the call returns silently.
                if (document.Root != null)
                {
                    XElement amServers =
                        document.Root.Element(AmServersRootElementName);
                    // The AmServers container is created on first use, so a config.xml without it
                    // gains one here.
                    if (amServers == null)
                    {
                        amServers = new XElement(AmServersRootElementName);
                        document.Root.Add(amServers);
                    }
                    amServers.Add(SerializeObjectToXElement(server));
                    document.Save(GetConfigurationXmlPath());
                }
            }
        }

        /// <summary>
        /// Finds the stored entry whose Id child parses to the server's Id. An entry with no Id
        /// child is compared as Guid.Empty. Id text that is not a GUID makes Guid.Parse throw, and
        /// nothing is saved. When no entry matches, the call does nothing.
        /// </summary>
        public void EditAmServer(AmServer server)
        {
            XDocument document = GetConfigurationDocument();
            XElement editElement =
                document.Root?.Element(AmServersRootElementName)?.Elements(AmServerElementName)
                    .FirstOrDefault(e => server.Id == Guid.Parse(e.Element(IdElementName)?.Value ?? Guid.Empty.ToString()));
            if (editElement != null)
            {
                server.Address = server.Url;
                // The new element is inserted after the old one before the old one is removed, so
                // the server keeps its position among its siblings.
                editElement.AddAfterSelf(SerializeObjectToXElement(server));
                editElement.Remove();
                document.Save(GetConfigurationXmlPath());
            }
        }

        /// <summary>
        /// Removes only the first entry whose Id matches, and saves only when one was found.
        /// Passing Guid.Empty matches the first entry that lacks an Id child.
        /// </summary>
        public void DeleteAmServer(Guid id)
        {
            XDocument document = GetConfigurationDocument();
            XElement deleteElement =
                document.Root?.Element(AmServersRootElementName)?.Elements(AmServerElementName)
                    .FirstOrDefault(e => id == Guid.Parse(e.Element(IdElementName)?.Value ?? Guid.Empty.ToString()));
            if (deleteElement != null)
            {
                deleteElement.Remove();
                document.Save(GetConfigurationXmlPath());
            }
        }

        #region children
        /// <summary>
        /// In-memory list of the share's environments. ReadEnvironments replaces it as a whole; the
        /// add, refresh and delete methods keep it in step afterwards.
        /// </summary>
        public List<Environment> Environments { get; private set; }
        /// <summary>
        /// Chains hold the same Environment objects as Environments, linked by id when the chains
        /// are loaded. RefreshEnvironment updates only the chain whose id it is given, so other
        /// chains keep the old object.
        /// </summary>
        public List<DtapChain> DtapChains { get; private set; }
        #endregion

        #region constructors
        /// <summary>
        /// The order of the calls matters: ReadDtapChains looks chain members up in Environments,
        /// so the environments must be read first. The empty list set here is replaced by
        /// ReadEnvironments.
        /// </summary>
        public EnvironmentDataManager()
        {
            Environments = new List<Environment>();
            ReadEnvironments();
            ReadDtapChains();
            ReadLicense();
        }

        /// <summary>
        /// By C# rules the base constructor runs before this body, so whatever it sets up from
        /// fileShare is in place before the same three reads run in the same order.
        /// </summary>
        public EnvironmentDataManager(string fileShare) : base(fileShare)
        {
            Environments = new List<Environment>();
            ReadEnvironments();
            ReadDtapChains();
            ReadLicense();
        }
        #endregion

        #region environments
        /// <summary>
        /// Parses each directory name returned by GetElementDirectories as a GUID and passes it to
        /// ReadEnvironment, skipping null results. A directory name that is not a GUID makes new
        /// Guid throw. The exception leaves the method, and Environments keeps only the
        /// environments added so far.
        /// </summary>
        public void ReadEnvironments()
        {
            Environments = new List<Environment>();
            // string.Format turns a null share into an empty string, which Directory.Exists
            // reports as missing, so the method returns with an empty list.
            string pathEnvironment = string.Format(@"{0}", AMFileShare);
            if (!Directory.Exists(pathEnvironment))
                return;

            foreach (Environment environment in
                GetElementDirectories(pathEnvironment).
                    Select(envDir => Path.GetFileName(envDir)).
                    Where(directoryName => !string.IsNullOrEmpty(directoryName)).
                    Select(directoryName => new Guid(directoryName)).
                    Select(environmentId => ReadEnvironment(environmentId, false)).
                    Where(environment => environment != null)
                )
            {
                Environments.Add(environment);
            }

            // The list is sorted by OrderNumber only here. AddEnvironment, and RefreshEnvironment for
            // an environment not loaded yet, append to the end without sorting again.
            Environments = Environments.OrderBy(e => e.OrderNumber).ToList();
        }

        /// <summary>
        /// Reads one environment again from disk and puts the new object into Environments and,
        /// when dtapId names a loaded chain, into that chain. Passing Guid.Empty for dtapId skips
        /// the chain update.
        /// </summary>
        public void RefreshEnvironment(Guid environmentId, Guid dtapId)
        {
            // The refreshed environment takes the old one's place; one that was not loaded yet is
            // appended to the end.
            int index = Environments.FindIndex(e => e.Id == environmentId);

            Environment environment = ReadEnvironment(environmentId, false);

            if (dtapId != Guid.Empty)
            {
                DtapChain dtapChain = DtapChains.FirstOrDefault(d => d.Id == dtapId);
                if (dtapChain != null)
                {
                    int chainIndex = dtapChain.Environments.FindIndex(e => e.Id == environmentId);

                    // The environment keeps its place in the chain; a chain that does not hold it
                    // is left as it is.
                    if (chainIndex >= 0)
                        dtapChain.Environments[chainIndex] = environment;
                }
            }

            if (index >= 0)
                Environments[index] = environment;
            else
                Environments.Add(environment);
        }

        /// <summary>
        /// Validation runs first, so a duplicate name or prefix throws before anything is written.
        /// The method then writes {share}\{id}\config\Environment.xml, creating its folders as
        /// needed, sets Path to {share}\{id}, and appends the environment to the list.
        /// </summary>
        public void AddEnvironment(Environment environment)
        {
            string fileLocation = string.Format(@"{0}\{1}\config\Environment.xml", AMFileShare, environment.Id);
            ValidateEnvironment(environment, true);
            XDocument document = GetNewDocument();
            document.Add(GetEnvironmentAsXElement(environment));
            string directory = Directory.GetParent(fileLocation).ToString();
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            document.Save(fileLocation);
            environment.Path = Path.Combine(string.Format(@"{0}", AMFileShare), environment.Id.ToString());
            Environments.Add(environment);
        }

        /// <summary>
        /// Looks for a share directory named with the source GUID's default string form, which is
        /// lower-case and hyphenated. The == comparison is case-sensitive, so a folder named in
        /// upper case is not matched and nothing is copied.
        /// </summary>
        public void CopyEnvironmentFiles(Guid sourceEnvironmentGuid, Environment targetEnvironment)
        {
            string pathEnvironment = string.Format(@"{0}", AMFileShare);
            if (!Directory.Exists(pathEnvironment))
                return;

            foreach (string folder in GetElementDirectories(pathEnvironment))
            {
                string name = Path.GetFileName(folder);
                if (name == sourceEnvironmentGuid.ToString())
                {
                    Environment sourceEnv = ReadEnvironment(sourceEnvironmentGuid, true);
                    // Objects whose VersionNumberIsCorrectInXml is false are passed to their edit
                    // methods before CopyDirectoryDeep, so anything those calls write under the
                    // source folder is included in the copy.
                    sourceEnv.Collections.Where(col => !col.Version.VersionNumberIsCorrectInXml).ToList().ForEach(c => EditCollection(c.Id));
                    sourceEnv.Layers.Where(l => !l.Version.VersionNumberIsCorrectInXml).ToList().ForEach(la => EditLayer(la.Id, true));
                    sourceEnv.Packages.Where(p => !p.Version.VersionNumberIsCorrectInXml).ToList().ForEach(pa => EditPackage(pa.Id));

                    string pathTo = Path.Combine(pathEnvironment, targetEnvironment.Id.ToString());

                    Directory.CreateDirectory(pathTo);

                    // CopyDirectoryDeep skips Environment.xml, and AddEnvironment then writes the
                    // target's own Environment.xml from targetEnvironment rather than the
                    // source's.
                    CopyDirectoryDeep(Path.Combine(pathEnvironment, name), pathTo);

                    AddEnvironment(targetEnvironment);
                }
            }
        }

        /// <summary>
        /// Validates and saves the object already held in Environments, so callers change that
        /// object in place and then pass its id; an unknown id throws. Validation with isNew false
        /// leaves this same environment out of the prefix clash check.
        /// </summary>
        public void EditEnvironment(Guid environmentId)
        {
            Environment environment = Environments.FirstOrDefault(e => e.Id == environmentId);
            if (environment == null)
            {
                throw new Exception(string.Format("Environment object with specified ID ({0}) not found", environmentId));
            }
            ValidateEnvironment(environment, false);
            base.EditEnvironment(environment);
        }

        /// <summary>
        /// The base delete runs before the list removal, so if it throws, the environment stays in
        /// Environments.
        /// </summary>
        public void DeleteEnvironment(Guid environmentId)
        {
            Environment environment = Environments.FirstOrDefault(e => e.Id == environmentId);
            base.DeleteEnvironment(environment);
            Environments.Remove(environment);
        }

        /// <summary>
        /// Copies a folder tree recursively. The destination folder is created before the name
        /// check, so a skipped source still leaves an empty folder behind. File.Copy is called
        /// without overwrite and throws if a destination file already exists.
        /// </summary>
        public static void CopyDirectoryDeep(string sourceDirectory, string destDirectory)
        {
            if (!Directory.Exists(destDirectory))
                Directory.CreateDirectory(destDirectory);

            string dirName = new DirectoryInfo(sourceDirectory).Name.ToLower();

            // The test is on the current source folder's own name, lower-cased, at every level of
            // the recursion; for example, a folder named Logging and everything inside it are
            // skipped.
            if (dirName == "auditing" || dirName == "logging"  || dirName == "monitoring" || dirName == ".svn" || dirName == "systems")
                return;

            foreach (string file in Directory.GetFiles(sourceDirectory))
            {
                string name = Path.GetFileName(file);
                if (name != null)
                {
                    string dest = Path.Combine(destDirectory, name);
                    // This comparison is exact, so a file named environment.xml in lower case is
                    // still copied.
                    if (name != "Environment.xml")
                        File.Copy(file, dest);
                }
            }

            foreach (string folder in Directory.GetDirectories(sourceDirectory))
            {
                string name = Path.GetFileName(folder);
                if (name != null)
                {
                    string dest = Path.Combine(destDirectory, name);
                    CopyDirectoryDeep(folder, dest);
                }
            }
        }
        #endregion

        public void ApplyLicense(string licensePath)
        {
            LicenseManager.ApplyLicense(licensePath);
        }

        /// <summary>
        /// Returns false for a blank prefix, for any character outside the pattern (a space, for
        /// example), or for a prefix used by another environment. Trim only affects the blank test:
        /// " ab " is not blank but fails the pattern because of its spaces, and " " fails as blank.
        /// The clash test compares case-sensitively. For a new environment it checks every
        /// environment; for an existing one it ignores the one with currentEnvironmentGuid.
        /// </summary>
        public bool ValidateEnvironmentPrefix(string input, Guid currentEnvironmentGuid, bool newEnvironment)
        {
            bool result = true;

            // Trim(' ') removes only spaces, so a tab-only prefix is not blank here; it fails the
            // pattern test instead.
            if (string.IsNullOrEmpty(input.Trim(' ')))
            {
                result = false;
            }
            else if (Regex.IsMatch(input, "[^a-zA-Z0-9-_]"))
            {
                result = false;
            }
            else if (Environments.Any(env => env.Prefix == input.Trim(' ') && (newEnvironment || env.Id != currentEnvironmentGuid)))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Throws instead of returning false. An empty prefix, a prefix held by another environment
        /// ignoring case, or a prefix rejected by ValidateEnvironmentPrefix each cause an
        /// exception.
        /// </summary>
        public void ValidateEnvironment(Environment environment, bool isNew)
        {
            // Check if name of the Object is not null or empty and if Object name already exists within the given Objects.
            ValidateObject(environment, Environments, "Environment", isNew);

            // Additionally, check if prefix is set
            if (string.IsNullOrEmpty(environment.Prefix))
                throw new NoNullOrEmptyValueAllowed("Prefix cannot be empty");

            // For a new environment, any case-insensitive match is a clash; for example, a new
            // prefix "DEV" throws when "dev" already exists.
            if (isNew)
            {    
                if (Environments.Any(item => environment.Prefix.Equals(item.Prefix, StringComparison.OrdinalIgnoreCase)))
                    throw new ObjectAlreadyExistsException(string.Format("Environment with the \"{0}\" prefix already exists", environment.Prefix));
            }
            else
            {            
                // For an edit, the environment being validated is excluded, so keeping its own
                // prefix passes.
                if (Environments.Any(item => item != environment && environment.Prefix.Equals(item.Prefix, StringComparison.OrdinalIgnoreCase)))
                    //found environment with same prefix, but no match
                    throw new ObjectAlreadyExistsException(string.Format("Environment with the \"{0}\" prefix already exists", environment.Prefix));
            }

            // This runs only after the clash checks pass, so a false result here in practice comes
            // from a whitespace-only prefix or a disallowed character, which is why the message
            // names illegal characters.
            if (!ValidateEnvironmentPrefix(environment.Prefix, environment.Id, isNew))
            {
                throw new Exception("Prefix contains illegal characters.");
            }
        }

        #region dtap chain
        /// <summary>
        /// Validates the chain and writes {share}\DTAP\{id}.xml. When the share has
        /// AppReport_Default.xml, it is copied beside the chain file as {id}_AppReport.xml. Only
        /// then is the chain added to DtapChains, so a failure in any earlier step leaves it out of
        /// the list.
        /// </summary>
        public void AddDtapChain(DtapChain dtapChain)
        {
            string fileLocation = string.Format(@"{0}\DTAP\{1}.xml", AMFileShare, dtapChain.Id);
            ValidateDTAPChain(dtapChain, true);
            XDocument document = GetNewDocument();
            document.Add(GetDtapChainAsXElement(dtapChain));
            string directory = Directory.GetParent(fileLocation).ToString();
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            document.Save(fileLocation);

            CreateDefaultAppReportSettingsFile(dtapChain.Id);

            DtapChains.Add(dtapChain);
        }

        /// <summary>
        /// Rewrites the chain's file from the in-memory object, so callers change that object in
        /// DtapChains first. The file must already exist, because XDocument.Load throws when it is
        /// missing.
        /// </summary>
        public void EditDtapChain(Guid dtapGuid)
        {
            string fileLocation = string.Format(@"{0}\DTAP\{1}.xml", AMFileShare, dtapGuid);
            DtapChain dtapChain = DtapChains.FirstOrDefault(d => d.Id == dtapGuid);
            if (dtapChain == null)
            {
                throw new Exception(string.Format("Dtap chain object with specified ID ({0}) not found", dtapGuid));
            }
            ValidateDTAPChain(dtapChain, false);
            XDocument document = XDocument.Load(fileLocation);
            // The old root is removed before the new one is added because an XDocument accepts
            // only one root element.
            document.Root?.Remove();
            document.Add(GetDtapChainAsXElement(dtapChain));
            document.Save(fileLocation);
        }

        /// <summary>
        /// Deletes the chain file and its AppReport copy when they exist, then drops the chain from
        /// the list; the member environments are left untouched.
        /// </summary>
        public void DeleteDtapChain(Guid dtapGuid)
        {
            string fileLocation = string.Format(@"{0}\DTAP\{1}.xml", AMFileShare, dtapGuid);
            DtapChain dtapChain = DtapChains.FirstOrDefault(d => d.Id == dtapGuid);
            if (dtapChain == null)
            {
                throw new Exception(string.Format("Dtap chain object with specified ID ({0}) not found", dtapGuid));
            }
            if (File.Exists(fileLocation))
            {
                File.Delete(fileLocation);
            }

            DeleteDefaultAppReportSettingsFile(dtapGuid);

            DtapChains.Remove(dtapChain);
        }

        /// <summary>
        /// A missing DTAP folder is created and yields an empty list. Each member id is looked up
        /// in Environments, and ids not found there are dropped without notice, so a chain can end
        /// up with fewer members than its file lists.
        /// </summary>
        private void ReadDtapChains()
        {
            DtapChains = new List<DtapChain>();
            string pathDtapChain = string.Format(@"{0}\DTAP", AMFileShare);
            if (!Directory.Exists(pathDtapChain))
            {
                Directory.CreateDirectory(pathDtapChain);
                return;
            }

            foreach (string dtapChainFile in GetElementXmlFiles(pathDtapChain))
            {
                XDocument document = XDocument.Load(dtapChainFile);

                XElement root = document.Root;

                if (root != null)
                {
                    XElement environments = root.Element("Environments");
                    XElement id = root.Element(IdElementName);
                    XElement name = root.Element("Name");
                    XElement description = root.Element("Description");

                    // Id and Name are required: a missing element makes .Value throw, a non-GUID
                    // Id makes new Guid throw, and either one stops the whole load.
                    DtapChain dtapChain = new DtapChain() { Id = new Guid(id.Value), Name = name.Value };

                    if (description != null)
                        dtapChain.Description = description.Value;

                    if (environments != null)
                    {
                        // Descendants finds Environment elements at any depth; members keep the
                        // file's order, which the writer produces in list order, so the chain
                        // order survives a save and a reload.
                        foreach (Environment environment in from envItem in environments.Descendants("Environment")
                                                            select Environments.FirstOrDefault(p => p.Id == new Guid(envItem.Element("EnvironmentId").Value)) into env where env != null
                                                            select env)
                        {
                            dtapChain.Environments.Add(environment);
                        }
                    }

                    DtapChains.Add(dtapChain);
                }
            }
        }

        /// <summary>
        /// Produces the layout ReadDtapChains reads: Id, Name, Description and Environments. A null
        /// Description becomes an empty element, which reads back as an empty string.
        /// </summary>
        private XElement GetDtapChainAsXElement(DtapChain dtapChain)
        {
            XElement dtapChainElement = new XElement
                (
                    "DtapChain",
                    new XElement(IdElementName, dtapChain.Id),
                    new XElement("Name", dtapChain.Name),
                    new XElement("Description", dtapChain.Description),
                    GetEnvironmentsElementAsXElement(dtapChain)
                );
            return dtapChainElement;
        }

        /// <summary>
        /// Only the environment ids are stored. A null list still produces an empty Environments
        /// element.
        /// </summary>
        private static XElement GetEnvironmentsElementAsXElement(DtapChain dtapChain)
        {
            XElement dtapEnvironments = new XElement("Environments");
            if (dtapChain.Environments != null)
            {
                foreach (XElement environment in from env in dtapChain.Environments select new XElement("Environment", new XElement("EnvironmentId", env.Id)))
                {
                    dtapEnvironments.Add(environment);
                }
            }
            return dtapEnvironments;
        }

        /// <summary>
        /// Chains get the shared ValidateObject checks plus a required name; there is no
        /// prefix-like rule for chains.
        /// </summary>
        public void ValidateDTAPChain(DtapChain dtapChain, bool isNew)
        {
            // Check if name of the Object is not null or empty and if Object name already exists within the given Objects.
            ValidateObject(dtapChain, DtapChains, "DTAP Chain", isNew);

            // Additionally, check if name is set
            if (string.IsNullOrEmpty(dtapChain.Name))
                throw new NoNullOrEmptyValueAllowed("Name cannot be empty");
        }

        /// <summary>
        /// File.Copy is called without overwrite, so it throws if {id}_AppReport.xml already
        /// exists. Without AppReport_Default.xml no settings file is created.
        /// </summary>
        private void CreateDefaultAppReportSettingsFile(Guid dtapId)
        {
            string defaultAppReportSettingsFileName = string.Format(@"{0}\AppReport_Default.xml", AMFileShare);

            if (File.Exists(defaultAppReportSettingsFileName))
            {
                string newFileName = string.Format(@"{0}\DTAP\{1}_AppReport.xml", AMFileShare, dtapId);

                File.Copy(defaultAppReportSettingsFileName, newFileName);
            }
        }

        /// <summary>
        /// A missing file is ignored, so deleting a chain that never got a settings copy still
        /// succeeds.
        /// </summary>
        private void DeleteDefaultAppReportSettingsFile(Guid dtapId)
        {
            string fileName = string.Format(@"{0}\DTAP\{1}_AppReport.xml", AMFileShare, dtapId);

            if (File.Exists(fileName))
                File.Delete(fileName);
        }
        #endregion

        /// <summary>
        /// Reads both environments from disk with ReadEnvironment instead of using the Environments
        /// list, and runs the diff in both directions for collections, layers and packages. For
        /// example, source {A v2, B v1} against target {A v1, C v1} gives source [A, B] and target
        /// [A, C].
        /// </summary>
        public void GetDifferences(Guid sourceEnvironmentId, Guid targetEnvironmentId, out List<IAMVersionObject> sourceEnvObjects, out List<IAMVersionObject> targetEnvObjects)
        {
            Environment sourceEnvironment = ReadEnvironment(sourceEnvironmentId, true);
            Environment targetEnvironment = ReadEnvironment(targetEnvironmentId, true);

            List<IAMVersionObject> sourceEnvAmObjects = new List<IAMVersionObject>();
            List<IAMVersionObject> targetEnvAmObjects = new List<IAMVersionObject>();

            GetDifferingAMVersionObjects(sourceEnvAmObjects, new List<IAMVersionObject>(sourceEnvironment.Collections), new List<IAMVersionObject>(targetEnvironment.Collections));
            GetDifferingAMVersionObjects(targetEnvAmObjects, new List<IAMVersionObject>(targetEnvironment.Collections), new List<IAMVersionObject>(sourceEnvironment.Collections));

            GetDifferingAMVersionObjects(sourceEnvAmObjects, new List<IAMVersionObject>(sourceEnvironment.Layers), new List<IAMVersionObject>(targetEnvironment.Layers));
            GetDifferingAMVersionObjects(targetEnvAmObjects, new List<IAMVersionObject>(targetEnvironment.Layers), new List<IAMVersionObject>(sourceEnvironment.Layers));

            GetDifferingAMVersionObjects(sourceEnvAmObjects, new List<IAMVersionObject>(sourceEnvironment.Packages), new List<IAMVersionObject>(targetEnvironment.Packages));
            GetDifferingAMVersionObjects(targetEnvAmObjects, new List<IAMVersionObject>(targetEnvironment.Packages), new List<IAMVersionObject>(sourceEnvironment.Packages));

            sourceEnvObjects = sourceEnvAmObjects;
            targetEnvObjects = targetEnvAmObjects;
        }

        /// <summary>
        /// Adds a source object when the target holds the same Id with a different Version, or
        /// holds no object with that Id at all; a matching Id with an equal Version adds nothing.
        /// </summary>
        private static void GetDifferingAMVersionObjects(ICollection<IAMVersionObject> returnList, IEnumerable<IAMVersionObject> sourceList, List<IAMVersionObject> targetList)
        {
            foreach (IAMVersionObject amObject in sourceList)
            {
                if (targetList.FirstOrDefault(c => c.Id == amObject.Id && c.Version != amObject.Version) != null)
                {
                    returnList.Add(amObject);
                }
                else if (targetList.All(c => c.Id != amObject.Id))
                {
                    returnList.Add(amObject);
                }
            }
        }

        /// <summary>
        /// Reports every source variable: as Added when the target lacks its Id, otherwise as
        /// Changed, even when both values are equal. Target-only ids follow as Removed. For
        /// example, source {x=1, y=2} and target {y=2, z=3} give x Added, y Changed (2 to 2) and z
        /// Removed.
        /// </summary>
        public List<UIOverridenVariable> GetOverriddenValues(Collection sourceCollection, Collection targetCollection)
        {
            List<UIOverridenVariable> results = new List<UIOverridenVariable>();

            foreach (OverriddenVariable overridenVariable in sourceCollection.OverriddenVariables)
            {
                OverriddenVariable matchingOverridenVariable = targetCollection.OverriddenVariables.FirstOrDefault(o => o.Id == overridenVariable.Id);
                if (matchingOverridenVariable == null)
                {
                    results.Add(new UIOverridenVariable(overridenVariable, DtapComparison.DtapComparison.Added) { SourceValue = overridenVariable.Value, TargetValue = null });
                }
                else
                {
                    results.Add(new UIOverridenVariable(overridenVariable, DtapComparison.DtapComparison.Changed) { SourceValue = overridenVariable.Value, TargetValue = matchingOverridenVariable.Value });
                }
            }

            // At this point results holds exactly the source ids, so this filter leaves only the
            // variables that exist in the target alone.
            foreach (OverriddenVariable overridenVariable in targetCollection.OverriddenVariables.Where(variable => results.All(i => i.Item.Id != variable.Id)))
            {
                results.Add(new UIOverridenVariable(overridenVariable, DtapComparison.DtapComparison.Removed) { SourceValue = null, TargetValue = overridenVariable.Value });
            }

            return results;
        }

        /// <summary>
        /// Matches layers by Layer.Id. An equal version is left out of the result, a different
        /// version is Different, a source-only layer is Added and a target-only layer is Removed.
        /// For example, source {L1 v1, L2 v1} and target {L1 v1, L3 v1} give L2 Added and L3
        /// Removed.
        /// </summary>
        public List<UILayer> CompareCollectionLayers(Collection sourceCollection, Collection targetCollection)
        {
            List<UILayer> result = new List<UILayer>();
            foreach (CollectionLayer layer in sourceCollection.Layers)
            {
                CollectionLayer matchingCollectionLayer = targetCollection.Layers.FirstOrDefault(l => l.Layer.Id == layer.Layer.Id);

                if (matchingCollectionLayer != null)
                {
                    if (matchingCollectionLayer.Layer.Version == layer.Layer.Version)
                        continue;

                    result.Add(new UILayer(layer, DtapComparison.DtapComparison.Different));
                    continue;
                }

                result.Add(new UILayer(layer, DtapComparison.DtapComparison.Added));
            }

            foreach (CollectionLayer collectionLayer in targetCollection.Layers.Where(collectionLayer => sourceCollection.Layers.All(i => i.Layer.Id != collectionLayer.Layer.Id)))
            {
                result.Add(new UILayer(collectionLayer, DtapComparison.DtapComparison.Removed));
            }

            return result;
        }

        /// <summary>
        /// Applies the same rules as CompareCollectionLayers to packages, matching by Package.Id
        /// and comparing Package.Version; unchanged packages are left out.
        /// </summary>
        public List<UIPackage> CompareLayerPackages(Layer sourceLayer, Layer targetLayer)
        {
            List<UIPackage> result = new List<UIPackage>();
            foreach (var package in sourceLayer.Packages)
            {
                var matchingLayerPackage = targetLayer.Packages.FirstOrDefault(p => p.Package.Id == package.Package.Id);

                if (matchingLayerPackage != null)
                {
                    if (matchingLayerPackage.Package.Version == package.Package.Version)
                    {
                        continue;
                    }
                    result.Add(new UIPackage(package, DtapComparison.DtapComparison.Different));
                    continue;
                }
                result.Add(new UIPackage(package, DtapComparison.DtapComparison.Added));
            }

            foreach (LayerPackage layerPackage in targetLayer.Packages.Where(layerPackage => sourceLayer.Packages.All(l => l.Package.Id != layerPackage.Package.Id)))
            {
                result.Add(new UIPackage(layerPackage, DtapComparison.DtapComparison.Removed));
            }

            return result;
        }

        /// <summary>
        /// Equality here means Version.CompareTo returns 0, not the == operator.
        /// </summary>
        public bool CompareEnvironmentVersions(Environment a, Environment b)
        {
            return a.Version.CompareTo(b.Version) == 0;
        }

        #region UIDtapComparison
        /// <summary>
        /// Pairs a collection layer with its comparison outcome; in this file only
        /// CompareCollectionLayers creates it.
        /// </summary>
        public class UILayer
        {
            public CollectionLayer Item { get; set; }
            public DtapComparison.DtapComparison Comparison { get; set; }

            public UILayer(CollectionLayer layer, DtapComparison.DtapComparison comparison)
            {
                this.Item = layer;
                this.Comparison = comparison;
            }
        }

        /// <summary>
        /// GetOverriddenValues fills SourceValue and TargetValue, leaving null on the side where
        /// the variable is absent.
        /// </summary>
        public class UIOverridenVariable
        {
            public OverriddenVariable Item { get; set; }

            public object SourceValue { get; set; }
            public object TargetValue { get; set; }
            public DtapComparison.DtapComparison Comparison { get; set; }

            public UIOverridenVariable(OverriddenVariable overridenVariable, DtapComparison.DtapComparison comparison)
            {
                this.Item = overridenVariable;
                this.Comparison = comparison;
            }
        }

        /// <summary>
        /// Pairs a layer package with its comparison outcome; in this file only
        /// CompareLayerPackages creates it.
        /// </summary>
        public class UIPackage
        {
            public LayerPackage Item { get; set; }
            public DtapComparison.DtapComparison Comparison { get; set; }

            public UIPackage(LayerPackage package, DtapComparison.DtapComparison comparison)
            {
                this.Item = package;
                this.Comparison = comparison;
            }
        }
        #endregion
    }
}
