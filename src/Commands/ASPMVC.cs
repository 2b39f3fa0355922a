/*
 * Detects ASP.NET MVC installations and records them in InstallInfo.xml. It reads InstallPath
 * values under HKLM\SOFTWARE\Microsoft for MVC 4 (standalone, Visual Studio 2010 and Visual Studio
 * 2012 variants) and for ASP.NET Web Stack 5, and adds a Visual Studio 2017 check. Each lookup
 * stores its result in a field. XMLParse then loads InstallInfo.xml from the working directory,
 * copies those fields into the children of the first ASPMVC element and saves the file. MVC() runs
 * them in that order.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace InstallInfoGenerator
{
    internal class ASPMVC
    {
        /// <summary>
        /// key and path are scratch values shared by every lookup method, so each call overwrites
        /// them; they only mean something right after the method that set them.
        /// </summary>
        private RegistryKey key;
        private string path;
        private string isMVC4installedPath;
        private string isMVC4VS2010installedPath;
        private string isMVC4VS2012installedPath;
        private string isMVC5installedPath;
        private bool is2017MVCinstalled;

        /// <summary>
        /// Every registry lookup runs before XMLParse, because XMLParse only copies the fields
        /// these lookups fill; a field whose key is absent is written unset.
        /// </summary>
        public void MVC()
        {
            ASPMVC4VS2010();
            ASPMVC4VS2012();
            ASPMVC4();
            ASPMVC5();
            ASPMVC2017();
            XMLParse();
        }
        public void ASPMVC4()
        {
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ASP.NET MVC 4");
            if (key != null)
            {
                path = (string)key.GetValue("InstallPath");

                // When the base key has no InstallPath, the Runtime subkey is tried; the field is
                // set only if one of the two yields a non-empty path.
                if (string.IsNullOrEmpty(path))
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ASP.NET MVC 4\Runtime");
                    if (key != null)
                        path = (string)key.GetValue("InstallPath");
                }
                if (!string.IsNullOrEmpty(path))
                    isMVC4installedPath = path;
            }
        }
        public void ASPMVC4VS2010()
        {
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ASP.NET MVC 4\Visual Studio 2010");
            if (key != null)
            {
                path = (string)key.GetValue("InstallPath");
                if (!string.IsNullOrEmpty(path))
                    isMVC4VS2010installedPath = path;
            }
        }
        public void ASPMVC4VS2012()
        {
            // The Visual Studio 2012 variant is read from the "Visual Studio 11" subkey.
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ASP.NET MVC 4\Visual Studio 11");
            if (key != null)
            {
                path = (string)key.GetValue("InstallPath");
                if (!string.IsNullOrEmpty(path))
                    isMVC4VS2012installedPath = path;
            }
        }
        public void ASPMVC5()
        {
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ASP.NET Web Stack 5");
            if (key != null)
            {
                // Each subkey overwrites path, so with several subkeys the last one enumerated
                // supplies the stored path.
                foreach (string keyname in key.GetSubKeyNames())
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ASP.NET Web Stack 5\" + keyname);
                    if (key != null)
                        path = (string)key.GetValue("InstallPath");
                }

                if (!string.IsNullOrEmpty(path))
                    isMVC5installedPath = path;
            }

        }

        public void ASPMVC2017()
        {
            is2017MVCinstalled = VS2017Instance.GetVS2017Instance("MVC");
        }

        public void XMLParse()
        {
            string InstallInfoXml = "InstallInfo.xml";

            XmlDocument allInstalledVersion = new XmlDocument();
            allInstalledVersion.Load(InstallInfoXml);

            // If InstallInfo.xml has no ASPMVC element, NodeList[0] is null and the assignments
            // below throw; nothing in this method catches it.
            XmlNodeList NodeList = allInstalledVersion.GetElementsByTagName("ASPMVC");
            // Children are addressed by position: 0 MVC4, 1 VS2010, 2 VS2012, 3 MVC5, 4 the VS2017
            // flag, written as "True" or "False", so the template must list them in that order.
            NodeList[0].ChildNodes[0].InnerText = isMVC4installedPath;
            NodeList[0].ChildNodes[1].InnerText = isMVC4VS2010installedPath;
            NodeList[0].ChildNodes[2].InnerText = isMVC4VS2012installedPath;
            NodeList[0].ChildNodes[3].InnerText = isMVC5installedPath;
            NodeList[0].ChildNodes[4].InnerText = is2017MVCinstalled.ToString();

            allInstalledVersion.Save(InstallInfoXml);

        }
    }
}
