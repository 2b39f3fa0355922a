// Stand-in for Microsoft.Web.Administration, IIS's management API, which NuGet doesn't serve here and IIS
// can't run here. ServerManager reads the sites from IIS's own configuration file,
// %windir%\System32\inetsrv\config\applicationHost.config: configuration/system.applicationHost/sites/site,
// each with a name and bindings/binding elements (attributes protocol and bindingInformation, such as "*:8080:").
namespace Microsoft.Web.Administration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class ServerManager : IDisposable
    {
        public List<Site> Sites { get; } = new List<Site>();

        public ServerManager()
        {
            XmlDocument config = new XmlDocument();
            config.XmlResolver = null;
            config.Load(Path.Combine(Environment.GetEnvironmentVariable("windir"), "System32", "inetsrv", "config", "applicationHost.config"));
            foreach (XmlElement site in config.SelectNodes("configuration/system.applicationHost/sites/site"))
            {
                Site current = new Site(site.GetAttribute("name"));
                foreach (XmlElement binding in site.SelectNodes("bindings/binding"))
                {
                    current.Bindings.Add(new Binding(binding.GetAttribute("protocol"), binding.GetAttribute("bindingInformation")));
                }
                Sites.Add(current);
            }
        }

        public void Dispose()
        {
        }
    }

    public class Site
    {
        public Site(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<Binding> Bindings { get; } = new List<Binding>();
    }

    public class Binding
    {
        public Binding(string protocol, string bindingInformation)
        {
            Protocol = protocol;
            BindingInformation = bindingInformation;
        }

        public string Protocol { get; }

        public string BindingInformation { get; }
    }
}
