// Stand-in for the Visual Studio installer's COM server (SetupConfiguration), which can't run here.
// It lists the instances kept in the registry under HKLM\SOFTWARE\stubs\VisualStudio\Setup\Instances\<instance id>:
// value InstallationPath (string), value State (DWORD of InstanceState flags), and a subkey Packages
// with one value a package, its name the package id and its data the package type (Workload, Component).
// The members that the project does not call only hold their COM slots and throw.
namespace Microsoft.VisualStudio.Setup.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Win32;

    public class SetupConfiguration : ISetupConfiguration2, ISetupHelper
    {
        public IEnumSetupInstances EnumAllInstances()
        {
            var instances = new Queue<ISetupInstance>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\stubs\VisualStudio\Setup\Instances"))
            {
                if (key != null)
                {
                    foreach (string id in key.GetSubKeyNames())
                    {
                        using (RegistryKey instance = key.OpenSubKey(id))
                        {
                            instances.Enqueue(new SetupInstance(instance));
                        }
                    }
                }
            }
            return new EnumSetupInstances(instances);
        }

        IEnumSetupInstances ISetupConfiguration2.EnumInstances() => throw new NotImplementedException();
        ISetupInstance ISetupConfiguration2.GetInstanceForCurrentProcess() => throw new NotImplementedException();
        ISetupInstance ISetupConfiguration2.GetInstanceForPath(string path) => throw new NotImplementedException();
    }

    class EnumSetupInstances : IEnumSetupInstances
    {
        private readonly Queue<ISetupInstance> instances;

        public EnumSetupInstances(Queue<ISetupInstance> instances)
        {
            this.instances = instances;
        }

        public void Next(int celt, ISetupInstance[] rgelt, out int pceltFetched)
        {
            pceltFetched = 0;
            while (pceltFetched < celt && instances.Count > 0)
            {
                rgelt[pceltFetched++] = instances.Dequeue();
            }
        }
    }

    class SetupInstance : ISetupInstance2
    {
        private readonly string installationPath;
        private readonly InstanceState state;
        private readonly ISetupPackageReference[] packages;

        public SetupInstance(RegistryKey key)
        {
            installationPath = (string)key.GetValue("InstallationPath");
            state = (InstanceState)unchecked((uint)(int)key.GetValue("State", 0));
            using (RegistryKey packageKey = key.OpenSubKey("Packages"))
            {
                packages = packageKey == null ? new ISetupPackageReference[0] : packageKey.GetValueNames()
                    .Select(id => (ISetupPackageReference)new SetupPackageReference(id, (string)packageKey.GetValue(id)))
                    .ToArray();
            }
        }

        public string GetInstallationPath()
        {
            return installationPath;
        }

        public InstanceState GetState()
        {
            return state;
        }

        public ISetupPackageReference[] GetPackages()
        {
            return packages;
        }

        string ISetupInstance2.GetInstanceId() => throw new NotImplementedException();
        System.Runtime.InteropServices.ComTypes.FILETIME ISetupInstance2.GetInstallDate() => throw new NotImplementedException();
        string ISetupInstance2.GetInstallationName() => throw new NotImplementedException();
        string ISetupInstance2.GetInstallationVersion() => throw new NotImplementedException();
        string ISetupInstance2.GetDisplayName(int lcid) => throw new NotImplementedException();
        string ISetupInstance2.GetDescription(int lcid) => throw new NotImplementedException();
        string ISetupInstance2.ResolvePath(string pwszRelativePath) => throw new NotImplementedException();
    }

    class SetupPackageReference : ISetupPackageReference
    {
        private readonly string id;
        private readonly string type;

        public SetupPackageReference(string id, string type)
        {
            this.id = id;
            this.type = type;
        }

        public string GetId()
        {
            return id;
        }

        string ISetupPackageReference.GetType()
        {
            return type;
        }

        string ISetupPackageReference.GetVersion() => throw new NotImplementedException();
        string ISetupPackageReference.GetChip() => throw new NotImplementedException();
        string ISetupPackageReference.GetLanguage() => throw new NotImplementedException();
        string ISetupPackageReference.GetBranch() => throw new NotImplementedException();
    }
}
