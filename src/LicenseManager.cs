/*
 * Installs a license by copying a given file to License.xml at the share root, overwriting any
 * earlier copy; a missing source makes File.Copy throw.
 */
using System.IO;

namespace AutomationMachine.Data
{
    public class LicenseManager
    {
        private readonly string _fileShare;

        public LicenseManager(string fileShare)
        {
            _fileShare = fileShare;
        }

        public void ApplyLicense(string licensePath)
        {
            File.Copy(licensePath, string.Format(@"{0}\License.xml", _fileShare), true);
        }
    }
}
