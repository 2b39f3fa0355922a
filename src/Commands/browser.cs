/*
 * Reads browser versions from HKLM registry keys for Internet Explorer, Firefox, Opera and Safari,
 * and stores each in a field. XMLParse writes those fields into the first Browsers element of
 * InstallInfo.xml. Browsers() runs the four lookups first and XMLParse last. The Version,
 * VersionNumber, Path and key fields are scratch storage overwritten by each lookup.
 */
using System;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Diagnostics;
using System.IO;

namespace InstallInfoGenerator
{
    internal class Browser
    {
        private String Version;
        private String VersionNumber;
        private String Path;
        private RegistryKey key;
        private string isIEinstalledVersion;
        private string isFirefoxinstalledVersion;
        private string isChromeinstalledVersion;
        private string isSafariinstalledVersion;
        private string isOperainstalledVersion;
        public void Browsers()
        {
            InternetExplorer();
            FireFox();
            Opera();
            Safari();

            XMLParse();

        }

        public void InternetExplorer()
        {
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
            if (key != null)
            {
                Version = (String)key.GetValue("Version");
                if (Version != null)
                {
                    // Takes the first major.minor pair, so "11.0.9600.16428" gives "11.0".
                    // Match.Value is empty rather than null when nothing matches, so in that case
                    // the field gets an empty string.
                    VersionNumber = Regex.Match(Version, @"\d+\.\d+", RegexOptions.None).Value;
                    if (VersionNumber != null)
                    {
                        isIEinstalledVersion = VersionNumber;
                    }
                }
            }
        }

        public void FireFox()
        {
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Mozilla\Mozilla Firefox");
            if (key != null)
            {
                Version = (String)key.GetValue("CurrentVersion");
                if (Version != null)
                {
                    // The pattern takes the first three characters, and any dots at either end are
                    // then trimmed. For example, "52.0 (x86 en-US)" gives "52." and then "52",
                    // while "9.0.1" gives "9.0".
                    VersionNumber = Regex.Match(Version, @"...", RegexOptions.None).Value;
                    if (VersionNumber != null)
                    {
                        isFirefoxinstalledVersion = VersionNumber.Trim(new char[] { '.' });
                    }
                }
            }
        }

        public void Opera()
        {
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Opera Software");
            if (key != null)
            {
                // The "Last CommandLine" value is treated as the executable's path. Its file
                // version is read only when the process is 32-bit (pointer size 4) and the file
                // exists.
                Path = (String)key.GetValue("Last CommandLine");
                if (Path != null)
                {
                    if (IntPtr.Size == 4)
                    {
                        if (File.Exists(Path) == true)
                        {
                            isOperainstalledVersion = FileVersionInfo.GetVersionInfo(Path).ProductVersion;
                        }
                    }
                }
            }
        }

        public void Safari()
        {
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Apple Computer, Inc.\Safari");
            if (key != null)
            {
                // Safari's Version value is stored unchanged.
                Path = (String)key.GetValue("Version");
                if (Path != null)
                {
                    isSafariinstalledVersion = Path;
                }
            }
        }

        public void XMLParse()
        {
            string InstallInfoXml = "InstallInfo.xml";

            XmlDocument allInstalledVersion = new XmlDocument();
            allInstalledVersion.Load(InstallInfoXml);

            XmlNodeList NodeList = allInstalledVersion.GetElementsByTagName("Browsers");
            // Children are written by position: 0 Internet Explorer, 1 Firefox, 2 Opera, 3 Safari.
            NodeList[0].ChildNodes[1].InnerText = isFirefoxinstalledVersion;
            NodeList[0].ChildNodes[0].InnerText = isIEinstalledVersion;
            NodeList[0].ChildNodes[2].InnerText = isOperainstalledVersion;
            NodeList[0].ChildNodes[3].InnerText = isSafariinstalledVersion;

            allInstalledVersion.Save(InstallInfoXml);
        }
    }
}
