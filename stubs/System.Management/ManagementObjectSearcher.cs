// Stand-in for System.Management, whose ManagementObjectSearcher.Get() Mono does not implement:
// only the members that Regfun calls. It answers the Win32_ComputerSystem query with one object
// whose UserName is the user this process runs as, DOMAIN\name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            internal set { properties[propertyName] = value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> objects = new List<ManagementBaseObject>();

        internal void Add(ManagementBaseObject managementObject)
        {
            objects.Add(managementObject);
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection collection = new ManagementObjectCollection();
            // Any other query gives an empty collection here, whereas WMI runs it; and the one
            // object holds only UserName, not the other Win32_ComputerSystem properties.
            if (queryString.IndexOf("Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ManagementBaseObject computerSystem = new ManagementBaseObject();
                computerSystem["UserName"] = Environment.UserDomainName + "\\" + Environment.UserName;
                collection.Add(computerSystem);
            }
            return collection;
        }
    }
}
