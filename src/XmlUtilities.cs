/*
 * Loads the XML file at path if it exists. Otherwise it returns a new, unsaved document holding
 * only an empty root named rootName.
 */
using System.IO;
using System.Xml.Linq;

namespace AutomationMachine.Data
{
    public static class XmlUtilities
    {
        public static XDocument GetNewOrExistingDocument(string path, string rootName)
        {
            if (File.Exists(path))
            {
                return XDocument.Load(path);
            }
            return new XDocument(new XElement(rootName));
        }
    }
}
