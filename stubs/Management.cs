// Stand-in for System.Management's WMI (Mono throws NotImplementedException there): only the
// constructor and the indexer MindTex calls, answering "SerialNumber" with this machine's id.
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        public ManagementObject(string path) { }

        public object this[string propertyName]
        {
            get
            {
                if (propertyName != "SerialNumber") return null;
                return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            }
        }
    }
}
