/*
 * Reads and writes environment configuration as XML files under a share root, with one folder per
 * environment named by its Guid. ReadEnvironment loads config\Environment.xml and, on request, the
 * package, layer and collection files beneath config. It links layers to packages and collections
 * to layers by id, then keeps that environment so that EditCollection, EditLayer and EditPackage
 * can find their objects and write them back. Static helpers create documents, round-trip objects
 * through XmlSerializer, list Guid-named entries and check names before an add or edit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using AutomationMachine.Data.Exceptions;
using AutomationMachine.Data.Types;

namespace AutomationMachine.Data
{
    /// <summary>
    /// Abstract, so only derived managers are created; the protected members are for them.
    /// </summary>
    public abstract class DataManager
    {
        // The environment last read with its children. EditCollection, EditLayer and EditPackage
        // look up their objects in it.
        private Environment _environmentWithChildren;

        /// <summary>
        /// Root of every path built here; it is null when the parameterless constructor runs and
        /// the AMFileShare variable is unset.
        /// </summary>
        public string AMFileShare { get; private set; }
        /// <summary>
        /// Null until ReadLicense runs.
        /// </summary>
        public LicenseManager LicenseManager { get; private set; }

        #region constructors
        /// <summary>
        /// System.Environment is written in full because Environment in this namespace is the
        /// configuration type.
        /// </summary>
        protected DataManager() : this(System.Environment.GetEnvironmentVariable("AMFileShare"))
        {
        }

        protected DataManager(string fileShare)
        {
            AMFileShare = fileShare;
        }
        #endregion

        #region xml
        /// <summary>
        /// The document has a UTF-8 declaration and no root; callers add the root before saving.
        /// </summary>
        protected static XDocument GetNewDocument()
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", null));
        }

        /// <summary>
        /// The empty prefix and namespace pair keeps XmlSerializer from adding its default xsi and
        /// xsd declarations, so the returned root carries no xmlns attributes. item.GetType()
        /// serializes the runtime type, and a null item throws.
        /// </summary>
        protected static XElement SerializeObjectToXElement(object item)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            XDocument document = new XDocument();
            // The using block closes the writer, which completes the write into the document
            // before Root is read.
            using (XmlWriter writer = document.CreateWriter())
            {
                new XmlSerializer(item.GetType()).Serialize(writer, item, namespaces);
            }
            return document.Root;
        }

        /// <summary>
        /// Inverse of SerializeObjectToXElement; the caller casts the returned object to type.
        /// </summary>
        protected static object DeserializeXElementToObject(XElement element, Type type)
        {
            using (XmlReader reader = element.CreateReader())
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        /// <summary>
        /// A missing path gives an empty sequence instead of an exception, and any subfolder whose
        /// name does not parse as a Guid is skipped.
        /// </summary>
        protected static IEnumerable<string> GetElementDirectories(string path)
        {
            if (!Directory.Exists(path))
                return Enumerable.Empty<string>();

            return Directory.GetDirectories(path).Where(directory => IsGuid(Path.GetFileName(directory)));
        }

        /// <summary>
        /// The same rule applies to *.xml files: the name without its extension must be a Guid, so
        /// Environment.xml or Notes.xml is never returned.
        /// </summary>
        protected static IEnumerable<string> GetElementXmlFiles(string path)
        {
            if (!Directory.Exists(path))
                return Enumerable.Empty<string>();

            return Directory.GetFiles(path, "*.xml").Where(file => IsGuid(Path.GetFileNameWithoutExtension(file)));
        }

        private static bool IsGuid(string name)
        {
            Guid id;
            return Guid.TryParse(name, out id);
        }

        /// <summary>
        /// NumberStyles.None refuses signs, spaces and separators. So " 3", "+2", "-1", "0" or a
        /// missing element all give version 1 with VersionNumberIsCorrectInXml false, while "3"
        /// gives 3 marked correct.
        /// </summary>
        private static AMVersion ReadVersion(XElement element)
        {
            XElement version = element.Element("Version");
            int number;
            if (version != null && int.TryParse(version.Value, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number >= 1)
                return new AMVersion { Number = number, VersionNumberIsCorrectInXml = true };

            return new AMVersion { Number = 1, VersionNumberIsCorrectInXml = false };
        }
        #endregion

        /// <summary>
        /// With isNew, any case-insensitive name match fails whatever its Id. When editing, the
        /// item's own Id is excluded, so keeping its name passes. For example, editing Test to
        /// DEVELOPMENT fails when Development exists.
        /// </summary>
        protected static void ValidateObject<T>(T item, IEnumerable<T> items, string typeName, bool isNew) where T : IAMObject
        {
            if (string.IsNullOrEmpty(item.Name))
                throw new NoNullOrEmptyValueAllowed(string.Format("{0} name cannot be empty", typeName));

            if (items.Any(i => (isNew || i.Id != item.Id) && item.Name.Equals(i.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ObjectAlreadyExistsException(string.Format("{0} with the \"{1}\" name already exists", typeName, item.Name));
        }

        #region environments
        /// <summary>
        /// Built with literal backslashes, not Path.Combine: share\id\config\Environment.xml.
        /// </summary>
        private string GetEnvironmentXmlPath(Guid environmentId)
        {
            return string.Format(@"{0}\{1}\config\Environment.xml", AMFileShare, environmentId);
        }

        /// <summary>
        /// Only Version.Number is stored, so the VersionNumberIsCorrectInXml flag is not written.
        /// </summary>
        protected XElement GetEnvironmentAsXElement(Environment environment)
        {
            return new XElement
                (
                    "Environment",
                    new XElement("Id", environment.Id),
                    new XElement("Name", environment.Name),
                    new XElement("Prefix", environment.Prefix),
                    new XElement("OrderNumber", environment.OrderNumber),
                    new XElement("Version", environment.Version.Number)
                );
        }

        /// <summary>
        /// Returns null when the file is missing. Id and Path come from the argument and the share,
        /// not from the file. A missing OrderNumber makes the int cast throw, while a missing Name
        /// or Prefix becomes null.
        /// </summary>
        public Environment ReadEnvironment(Guid environmentId, bool includeChildren)
        {
            string fileLocation = GetEnvironmentXmlPath(environmentId);
            if (!File.Exists(fileLocation))
                return null;

            XElement root = XDocument.Load(fileLocation).Root;
            Environment environment = new Environment()
            {
                Id = environmentId,
                Name = (string)root.Element("Name"),
                Prefix = (string)root.Element("Prefix"),
                OrderNumber = (int)root.Element("OrderNumber"),
                Path = Path.Combine(string.Format(@"{0}", AMFileShare), environmentId.ToString()),
                Version = ReadVersion(root)
            };

            // The environment read here replaces any earlier one as the object the Edit methods
            // work on.
            if (includeChildren)
            {
                ReadChildren(environment);
                _environmentWithChildren = environment;
            }

            return environment;
        }

        /// <summary>
        /// The whole file is rewritten from the object with no validation; Save throws if the
        /// config folder does not exist.
        /// </summary>
        public void EditEnvironment(Environment environment)
        {
            XDocument document = GetNewDocument();
            document.Add(GetEnvironmentAsXElement(environment));
            document.Save(GetEnvironmentXmlPath(environment.Id));
        }

        /// <summary>
        /// Null is ignored; otherwise the folder and everything in it is deleted, which throws if
        /// the folder is missing.
        /// </summary>
        public void DeleteEnvironment(Environment environment)
        {
            if (environment == null)
                return;

            Directory.Delete(string.Format(@"{0}\{1}", AMFileShare, environment.Id), true);
        }
        #endregion

        #region children
        /// <summary>
        /// The query is lazy, so each file loads only as the caller enumerates it.
        /// </summary>
        private static IEnumerable<XElement> ReadChildElements(Environment environment, string folder)
        {
            return GetElementXmlFiles(string.Format(@"{0}\config\{1}", environment.Path, folder)).Select(file => XDocument.Load(file).Root);
        }

        /// <summary>
        /// Packages are read first, then layers, then collections, because each reference is looked
        /// up in lists already filled. An id with no match is dropped: a layer that lists packages
        /// A and B, where only A has a file, gets one LayerPackage. A child file without an Id
        /// element throws.
        /// </summary>
        private static void ReadChildren(Environment environment)
        {
            foreach (XElement element in ReadChildElements(environment, "Packages"))
            {
                environment.Packages.Add(new Package() { Id = new Guid(element.Element("Id").Value), Version = ReadVersion(element) });
            }

            foreach (XElement element in ReadChildElements(environment, "Layers"))
            {
                Layer layer = new Layer() { Id = new Guid(element.Element("Id").Value), Version = ReadVersion(element) };
                // The into clause continues the query with the looked-up package, so the where can
                // drop nulls.
                layer.Packages.AddRange(from packageId in element.Elements("Packages").Elements("PackageId")
                                        select environment.Packages.FirstOrDefault(p => p.Id == new Guid(packageId.Value)) into package where package != null
                                        select new LayerPackage() { Package = package });
                environment.Layers.Add(layer);
            }

            foreach (XElement element in ReadChildElements(environment, "Collections"))
            {
                Collection collection = new Collection() { Id = new Guid(element.Element("Id").Value), Version = ReadVersion(element) };
                collection.Layers.AddRange(from layerId in element.Elements("Layers").Elements("LayerId")
                                           select environment.Layers.FirstOrDefault(l => l.Id == new Guid(layerId.Value)) into layer where layer != null
                                           select new CollectionLayer() { Layer = layer });
                collection.OverriddenVariables.AddRange(from variable in element.Elements("OverriddenVariables").Elements("OverriddenVariable")
                                                        select new OverriddenVariable() { Id = new Guid(variable.Element("Id").Value), Value = (string)variable.Element("Value") });
                environment.Collections.Add(collection);
            }
        }

        /// <summary>
        /// Writes to config\folder\id.xml of the remembered environment; callers make sure one has
        /// been read.
        /// </summary>
        private void SaveChildElement(string folder, Guid id, XElement element)
        {
            XDocument document = GetNewDocument();
            document.Add(element);
            document.Save(string.Format(@"{0}\config\{1}\{2}.xml", _environmentWithChildren.Path, folder, id));
        }

        /// <summary>
        /// Throws a plain Exception when no environment was read with children or the id is not in
        /// it. Otherwise the file is rebuilt from memory, with layers as LayerId elements and
        /// variables as Id and Value pairs.
        /// </summary>
        public void EditCollection(Guid collectionId)
        {
            Collection collection = _environmentWithChildren?.Collections.FirstOrDefault(c => c.Id == collectionId);
            if (collection == null)
            {
                throw new Exception(string.Format("Collection object with specified ID ({0}) not found", collectionId));
            }
            SaveChildElement("Collections", collectionId, new XElement
                (
                    "Collection",
                    new XElement("Id", collection.Id),
                    new XElement("Version", collection.Version.Number),
                    new XElement("Layers", from l in collection.Layers select new XElement("LayerId", l.Layer.Id)),
                    new XElement("OverriddenVariables", from v in collection.OverriddenVariables select new XElement("OverriddenVariable", new XElement("Id", v.Id), new XElement("Value", v.Value)))
                ));
        }

        /// <summary>
        /// With includePackages, every package the layer refers to is also rewritten through
        /// EditPackage, which looks each one up again by id.
        /// </summary>
        public void EditLayer(Guid layerId, bool includePackages)
        {
            Layer layer = _environmentWithChildren?.Layers.FirstOrDefault(l => l.Id == layerId);
            if (layer == null)
            {
                throw new Exception(string.Format("Layer object with specified ID ({0}) not found", layerId));
            }
            SaveChildElement("Layers", layerId, new XElement
                (
                    "Layer",
                    new XElement("Id", layer.Id),
                    new XElement("Version", layer.Version.Number),
                    new XElement("Packages", from p in layer.Packages select new XElement("PackageId", p.Package.Id))
                ));

            if (includePackages)
                layer.Packages.ForEach(p => EditPackage(p.Package.Id));
        }

        public void EditPackage(Guid packageId)
        {
            Package package = _environmentWithChildren?.Packages.FirstOrDefault(p => p.Id == packageId);
            if (package == null)
            {
                throw new Exception(string.Format("Package object with specified ID ({0}) not found", packageId));
            }
            SaveChildElement("Packages", packageId, new XElement("Package", new XElement("Id", package.Id), new XElement("Version", package.Version.Number)));
        }
        #endregion

        /// <summary>
        /// Replaces LicenseManager with one bound to the current share root.
        /// </summary>
        protected void ReadLicense()
        {
            LicenseManager = new LicenseManager(AMFileShare);
        }
    }
}
