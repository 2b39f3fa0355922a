/*
 * Reads the local IIS installation from HKLM\SOFTWARE\Microsoft\INetStp and stores the install
 * folder in the field for its version. XMLParse then writes those fields into the first IIS
 * element of InstallInfo.xml, and IISInformation runs the lookup before the write.
 * IsFindIISPortNumber is a separate static helper that uses Microsoft.Web.Administration to check
 * whether any site already has an http binding on a given port. Exceptions in all three methods
 * are caught and ignored.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text.RegularExpressions;
using Microsoft.Web.Administration;
using System.Net.Sockets;
using System.Net.NetworkInformation; 

namespace InstallInfoGenerator
{
    class IIS
    {
        private RegistryKey key;
        private String Version;
        private string VersionNumber;
        
        private string isiis51installed;
        private string isiis60installed;
        private string isiis70installed;
        private string isiis75installed;
        private string isiis80installed;

        public void IISInformation()
        {
            IISInfo();
            XMLParse();
        }

        public void IISInfo()
        {
            try
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\INetStp");
                if (key != null)
                {
                    Version = (String)key.GetValue("VersionString");
                    String iispath = (String)key.GetValue("InstallPath");

                    // The install counts only when Microsoft.Web.Management.dll is present in the
                    // install folder and a VersionString exists; otherwise every version field
                    // stays unset.
                    if (File.Exists(iispath + @"\Microsoft.Web.Management.dll") && (Version != null))
                    {
                        // Letters and spaces are stripped to leave the number, so "Version 7.5"
                        // becomes "7.5". Only the five exact values below are recognized, and any
                        // other value sets no field.
                        VersionNumber = Regex.Replace(Version, @"[a-zA-Z ]", "");
                        if (VersionNumber == "8.0")
                        {
                            isiis80installed = iispath;
                        }
                        else if (VersionNumber == "7.5")
                        {
                            isiis75installed = iispath;
                        }
                        else if (VersionNumber == "7.0")
                        {
                            isiis70installed = iispath;
                        }
                        else if (VersionNumber == "6.0")
                        {
                            isiis60installed = iispath;
                        }
                        else if (VersionNumber == "5.1")
                        {
                            isiis51installed = iispath;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        public void XMLParse()
        {
            try
            {
                string InstallInfoXml = "InstallInfo.xml";

                XmlDocument allInstalledVersion = new XmlDocument();
                allInstalledVersion.Load(InstallInfoXml);

                XmlNodeList NodeList = allInstalledVersion.GetElementsByTagName("IIS");
                // Children 0 to 4 hold the 8.0, 7.5, 7.0, 6.0 and 5.1 paths. IISExpress writes
                // later children of the same element, so these positions must not shift.
                NodeList[0].ChildNodes[0].InnerText = isiis80installed;
                NodeList[0].ChildNodes[1].InnerText = isiis75installed;
                NodeList[0].ChildNodes[2].InnerText = isiis70installed;
                NodeList[0].ChildNodes[3].InnerText = isiis60installed;
                NodeList[0].ChildNodes[4].InnerText = isiis51installed;

                allInstalledVersion.Save(InstallInfoXml);
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Returns false when some http binding uses the port and true otherwise, which includes
        /// the case where ServerManager throws, since findPortNumber starts true.
        /// </summary>
        public static bool IsFindIISPortNumber(string customPortNumber)
        {
            bool findPortNumber = true;

            try
            {
                using (ServerManager iisManager = new ServerManager())
                {
                    foreach (Site currentSite in iisManager.Sites)
                    {
                        foreach (Binding binding in currentSite.Bindings)
                        {
                            if (binding.Protocol == "http")
                            {

                                string bindingInfo = binding.BindingInformation;
                                // Binding information has the form address:port:host; for example,
                                // "*:8080:" splits into "*", "8080" and "", so the second-to-last
                                // field is the port.
                                string[] bindingFields = bindingInfo.Split(':');

                                if (bindingFields[bindingFields.Length - 2].Equals(customPortNumber))
                                {
                                    findPortNumber = false;
                                    // break ends only the current site's binding loop; later sites
                                    // are still scanned, but the result stays false.
                                    break;
                                }


                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
            }
            return findPortNumber;
        }

    }
}
