/*
 * Records IIS Express install paths and provides a port check. IISExpressInfo enumerates the
 * version subkeys under HKLM\SOFTWARE\Microsoft\IISExpress and keeps the InstallPath of versions
 * 7.0, 7.5, 8.0 and 10.0. XMLParse writes them into later child positions of the same IIS element
 * that the IIS class fills. isPortNoValid is a static helper that rejects malformed port numbers
 * and ports already used by a local TCP or UDP listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation; 

namespace InstallInfoGenerator
{
    internal class IISExpress
    {
        string PortNo = string.Empty;
        RegistryKey key;
        RegistryKey temppath;
        string VersionNumber;
        string[] iisversion;
        string isiisexp70installed;
        string isiisexp75installed;
        string isiisexp80installed;
        string isiisexp100installed;

        public void IISExpressInformation()
        {
            IISExpressInfo();
            XMLParse();
        }

        public void IISExpressInfo()
        {
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\IISExpress");
            if (key != null)
            {
                iisversion = key.GetSubKeyNames();
                // Subkey names must match exactly; any other version name is opened and read but
                // not stored.
                foreach (string versionname in iisversion)
                {
                    temppath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\IISExpress\" + versionname);
                    String IISpath = (String)temppath.GetValue("InstallPath");
                    if (versionname == "7.0")
                    {
                        isiisexp70installed = IISpath;
                    }
                    else if (versionname == "7.5")
                    {
                        isiisexp75installed = IISpath;
                    }
                    else if (versionname == "8.0")
                    {
                        isiisexp80installed = IISpath;
                    }
                    else if (versionname == "10.0")
                    {
                        isiisexp100installed = IISpath;
                    }
                }
            }
        }

        public static bool isPortNoValid(string customPortNumber)
        {
            bool ok = true;

            // The checks short-circuit in order, so non-digit input never reaches Parse. double is
            // used for the range test, so a long digit string such as "99999999999" is rejected
            // before int.Parse could overflow. The accepted range is 1 to 65534, so both "65535"
            // and "0" fail.
            if (string.IsNullOrEmpty(customPortNumber) ||
                   !Regex.IsMatch(customPortNumber, "^[0-9]+$") ||
                   double.Parse(customPortNumber) >= 65535 || double.Parse(customPortNumber) <= 0)
            {
                ok = false;
            }
            else
            {
                try
                {
                    IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                    IPEndPoint[] tcpConnInfo = ipGlobalProperties.GetActiveTcpListeners();
                    IPEndPoint[] udpConnInfo = ipGlobalProperties.GetActiveUdpListeners();

                    List<int> tcpPorts = tcpConnInfo.Select(p => p.Port).ToList<int>();
                    List<int> udpPorts = udpConnInfo.Select(p => p.Port).ToList<int>();

                    // A port that appears among the active TCP or UDP listeners is taken; for
                    // example, "8080" fails while something listens on 8080. If listing the
                    // listeners throws, the port is still reported valid.
                    if (tcpPorts.Contains(int.Parse(customPortNumber)) || udpPorts.Contains(int.Parse(customPortNumber)))
                    {
                        ok = false;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return ok;
        }

        public void XMLParse()
        {
            string InstallInfoXml = "InstallInfo.xml";

            XmlDocument allInstalledVersion = new XmlDocument();
            allInstalledVersion.Load(InstallInfoXml);

            XmlNodeList NodeList = allInstalledVersion.GetElementsByTagName("IIS");
            // Children 5 to 8 get the 10.0, 8.0, 7.5 and 7.0 paths, and child 12 always gets
            // "localhost". Children 0 to 4 belong to the IIS class, so the template must keep at
            // least 13 children in this order.
            NodeList[0].ChildNodes[5].InnerText = isiisexp100installed;
            NodeList[0].ChildNodes[6].InnerText = isiisexp80installed;
            NodeList[0].ChildNodes[7].InnerText = isiisexp75installed;
            NodeList[0].ChildNodes[8].InnerText = isiisexp70installed;
            NodeList[0].ChildNodes[12].InnerText = "localhost";//IIS Nodes

            allInstalledVersion.Save(InstallInfoXml);
        }

    }
}
