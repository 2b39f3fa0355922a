/*
 * Gathers .NET Framework 2.0, 3.5 and 4.0 details from the HKLM registry and writes them into the
 * Framework20, Framework35 and Framework40 elements of InstallInfo.xml. For each framework it
 * reads the setup version and service pack, the MSBuild executable path under
 * MSBuild\ToolsVersions, and a PublicAssemblies folder under the matching Visual Studio
 * InstallDir. Frameworkinstalled() runs the three lookups and then XMLParse. Each lookup catches
 * its own exceptions: it prints the message, writes it to InstallInfo.log and sets
 * Program.IsException, so one failure skips only the rest of that framework.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace InstallInfoGenerator
{
    internal class Framework
    {
        /// <summary>
        /// path, version and key are scratch values overwritten by every lookup.
        /// </summary>
        private string path;
        private string version;
        private string servicePack;
        private RegistryKey key;

        /// <summary>
        /// Going by the code, the installedPath field of each framework holds the version string
        /// read from the setup key, not a folder.
        /// </summary>
        public string isFramework20installedPath;
        public string isFramework20MSBuildinstalledPath;
        private string isFramework20AssembliesinstalledPath;

        public string isFramework35installedPath;
        public string isFramework35MSBuildinstalledPath;
        private string isFramework35AssembliesinstalledPath;

        public string isFramework40installedPath;
        public string isFramework40MSBuildinstalledPath;
        private string isFramework40AssembliesinstalledPath;

        private string isFramework20ServicePackVersion;
        private string isFramework35ServicePackVersion;
        private string isFramework40ServicePackVersion;

        public void Frameworkinstalled()
        {
            Framework20();
            Framework35();
            Framework40();

            XMLParse();
        }

        public void Framework20()
        {
            try
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727");
                if (key != null)
                {
                    version = (String)key.GetValue("Version");
                    // If the SP value is missing, ToString throws here; the catch logs the error,
                    // and the 2.0 MSBuild and PublicAssemblies lookups are skipped.
                    isFramework20ServicePackVersion = (key.GetValue("SP")).ToString();
                    // When the key has no Version value, the key's own name, v2.0.50727, is
                    // recorded as the version.
                    if (version == null && isFramework20ServicePackVersion != null)
                    {
                        version = "v2.0.50727";
                    }
                    isFramework20installedPath = version;
                }

                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\2.0");
                if (key != null)
                {
                    path = (string)key.GetValue("MSBuildToolsPath");

                    if (path != null)
                    {
                        // The stored path appends Msbuild.exe directly, so it relies on
                        // MSBuildToolsPath ending in a backslash; the existence check inserts one
                        // itself.
                        if (File.Exists(String.Format("{0}\\Msbuild.exe", path)))
                            isFramework20MSBuildinstalledPath = path + @"Msbuild.exe";
                    }

                }

                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0");

                // The Visual Studio 8.0 key is tried first, then the 8.0Exp key.
                if (key == null)
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0Exp");
                }
                if (key != null)
                {
                    path = (string)key.GetValue("InstallDir");

                    // As with MSBuild, the stored folder is InstallDir plus "PublicAssemblies"
                    // with no separator, so InstallDir is expected to end in a backslash.
                    if (Directory.Exists(path + @"\PublicAssemblies"))
                    {
                        isFramework20AssembliesinstalledPath = path + @"PublicAssemblies";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (File.Exists("InstallInfo.log"))
                    File.AppendAllText("InstallInfo.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("InstallInfo.log", "Date Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));

                // Program.IsException records that a lookup failed; nothing in this class resets
                // it.
                Program.IsException = true;
            }
        }

        public void Framework35()
        {
            try
            {
                // The 3.5 lookup mirrors 2.0 but has no fallback, so a missing Version value
                // leaves the field null.
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5");
                if (key != null)
                {
                    version = (String)key.GetValue("Version");
                    // The same SP rule applies here: a missing SP value throws and skips the 3.5
                    // MSBuild and assemblies lookups.
                    isFramework35ServicePackVersion = (key.GetValue("SP")).ToString();
                    isFramework35installedPath = version;
                }

                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\3.5");
                if (key != null)
                {
                    path = (string)key.GetValue("MSBuildToolsPath");

                    if (path != null)
                    {
                        if (File.Exists(String.Format("{0}\\Msbuild.exe", path)))
                            isFramework35MSBuildinstalledPath = path + @"Msbuild.exe";
                    }

                }

                // The 3.5 assemblies are looked up under Visual Studio 9.0.
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\9.0");
                if (key != null)
                {
                    path = (string)key.GetValue("InstallDir");

                    if (Directory.Exists(path + @"\PublicAssemblies"))
                    {
                        isFramework35AssembliesinstalledPath = path + @"PublicAssemblies";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (File.Exists("InstallInfo.log"))
                    File.AppendAllText("InstallInfo.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("InstallInfo.log", "Date Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));

                Program.IsException = true;
            }
        }

        public void Framework40()
        {
            try
            {
                // For 4.0 only the Client profile key is read.
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client");

                if (key != null)
                {
                    version = (String)key.GetValue("Version");
                    // No service pack is read for 4.0; its field becomes an empty string whenever
                    // the Client key exists.
                    isFramework40ServicePackVersion = "";
                    isFramework40installedPath = version;
                }

                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\4.0");
                if (key != null)
                {
                    path = (string)key.GetValue("MSBuildToolsPath");

                    if (path != null)
                    {
                        if (File.Exists(String.Format("{0}\\Msbuild.exe", path)))
                            isFramework40MSBuildinstalledPath = path + @"Msbuild.exe";
                    }

                }
                string regPath = "10.0";
                // The Visual Studio key follows the 4.x version: "4.5.51209" selects
                // VisualStudio\11.0, and anything else selects 10.0. If the Client key was
                // missing, this field is null, StartsWith throws, and the assemblies lookup is
                // skipped after the error is logged.
                if (isFramework40installedPath.StartsWith("4.5"))
                {
                    regPath = "11.0";
                }

                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\" + regPath);
                if (key != null)
                {
                    path = (string)key.GetValue("InstallDir");

                    if (Directory.Exists(path + @"\PublicAssemblies"))
                    {
                        isFramework40AssembliesinstalledPath = path + @"PublicAssemblies";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (File.Exists("InstallInfo.log"))
                    File.AppendAllText("InstallInfo.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("InstallInfo.log", "Date Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));

                Program.IsException = true;
            }
        }

        public void XMLParse()
        {
            string InstallInfoXml = "InstallInfo.xml";

            XmlDocument allInstalledVersion = new XmlDocument();
            allInstalledVersion.Load(InstallInfoXml);

            XmlNodeList framework40Nodes = allInstalledVersion.GetElementsByTagName("Framework40");
            // Each framework element takes its children in the order version, service pack,
            // MSBuild path, PublicAssemblies folder. The elements are found by tag name, so their
            // order in the file does not matter.
            framework40Nodes[0].ChildNodes[0].InnerText = isFramework40installedPath;
            framework40Nodes[0].ChildNodes[1].InnerText = isFramework40ServicePackVersion;
            framework40Nodes[0].ChildNodes[2].InnerText = isFramework40MSBuildinstalledPath;
            framework40Nodes[0].ChildNodes[3].InnerText = isFramework40AssembliesinstalledPath;

            XmlNodeList framework35Nodes = allInstalledVersion.GetElementsByTagName("Framework35");
            framework35Nodes[0].ChildNodes[0].InnerText = isFramework35installedPath;
            framework35Nodes[0].ChildNodes[1].InnerText = isFramework35ServicePackVersion;
            framework35Nodes[0].ChildNodes[2].InnerText = isFramework35MSBuildinstalledPath;
            framework35Nodes[0].ChildNodes[3].InnerText = isFramework35AssembliesinstalledPath;

            XmlNodeList framework20Nodes = allInstalledVersion.GetElementsByTagName("Framework20");
            framework20Nodes[0].ChildNodes[0].InnerText = isFramework20installedPath;
            framework20Nodes[0].ChildNodes[1].InnerText = isFramework20ServicePackVersion;
            framework20Nodes[0].ChildNodes[2].InnerText = isFramework20MSBuildinstalledPath;
            framework20Nodes[0].ChildNodes[3].InnerText = isFramework20AssembliesinstalledPath;


            // All three elements are saved in a single write, after every lookup has run.
            allInstalledVersion.Save(InstallInfoXml);
        }
    }
}
