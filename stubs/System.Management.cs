// Stand-in for System.Management (WMI), which can't run here: under Mono every call throws NotImplementedException.
// It keeps its instances in the registry: HKLM\SOFTWARE\stubs\WMI\<namespace>\<class>\<instance name>, one string
// value a property. The namespace is the scope's path after the machine name (root\SecurityCenter2); the class is
// the name after FROM in the query. Connect() throws for a namespace that the registry doesn't hold, as WMI does;
// a class that the namespace doesn't hold gives no instances.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.Win32;

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }

        public ImpersonationLevel Impersonation { get; set; }
    }

    public enum ImpersonationLevel
    {
        Impersonate = 3
    }

    public class ManagementScope
    {
        internal readonly string RegistryPath;

        public ManagementScope(string path, ConnectionOptions options)
        {
            RegistryPath = @"SOFTWARE\stubs\WMI\" + path.TrimStart('\\').Split(new[] { '\\' }, 2)[1];
        }

        public void Connect()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                if (key == null)
                {
                    throw new InvalidOperationException("Invalid namespace");
                }
            }
        }
    }

    public class ObjectQuery
    {
        internal readonly string ClassName;

        public ObjectQuery(string query)
        {
            ClassName = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(scope.RegistryPath + @"\" + query.ClassName))
            {
                if (key != null)
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        using (RegistryKey instance = key.OpenSubKey(name))
                        {
                            objects.Add(new ManagementObject(instance.GetValueNames().ToDictionary(property => property, property => instance.GetValue(property))));
                        }
                    }
                }
            }
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
