/*
 * Lists the installed antivirus products through WMI and records them in InstallInfo.xml.
 * CheckInstalledAntiVirusProduct queries the AntivirusProduct class in root\SecurityCenter2 on the
 * local machine, and falls back to root\SecurityCenter when that query returns nothing. It builds
 * a comma-separated list of "name version" entries in AntiVirusProduct, using GetAntiVirusVersion
 * to read each product's file version. XMLParse then writes that list into the first child of the
 * AntiVirus element. WMI and property failures are swallowed, which leaves whatever text had been
 * built so far.
 */
using System;
using System.Linq;
using System.Management;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace InstallInfoGenerator
{
    internal class CheckAntiVirus
    {
        /// <summary>
        /// AntiVirusProduct accumulates and is never cleared, so running the detection twice on the
        /// same instance appends every product a second time.
        /// </summary>
        string AntiVirusProduct = string.Empty;
        string AntiVirusVersion = string.Empty;
        string AntiVirusPath = string.Empty;

        public void AntiVirusInformation()
        {
            CheckInstalledAntiVirusProduct();
            XMLParse();
        }

        public void CheckInstalledAntiVirusProduct()
        {
            try
            {
                // The scope is addressed through the local machine name, giving a path of the form
                // \\NAME\root\SecurityCenter2.
                string machineName = "\\\\" + Environment.MachineName;
                string wmipath = machineName + "\\root\\SecurityCenter2";
                ConnectionOptions conn = new ConnectionOptions();
                conn.EnablePrivileges = true;
                conn.Impersonation = ImpersonationLevel.Impersonate;

                ManagementScope scope = new ManagementScope(wmipath, conn);
                scope.Connect();
                ObjectQuery query = new ObjectQuery("SELECT * FROM AntivirusProduct");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection allProductCollection = searcher.Get();

                // Only an empty result sends the query to the older SecurityCenter namespace; if
                // connecting there fails, the empty SecurityCenter2 collection is kept.
                if (allProductCollection.Count < 1)
                {
                    try
                    {
                        var securityCenterScope = new ManagementScope(machineName + "\\root\\SecurityCenter", conn);
                        securityCenterScope.Connect();
                        ObjectQuery securityCenterQuery = new ObjectQuery("SELECT * FROM AntivirusProduct");
                        ManagementObjectSearcher securityCenterSearcher = new ManagementObjectSearcher(securityCenterScope, securityCenterQuery);
                        allProductCollection = securityCenterSearcher.Get();
                    }
                    catch { }
                }

                try
                {
                    string AntiVirusProductName = string.Empty;
                    string AntiVirusFilePath = string.Empty;

                    if (allProductCollection.Count > 0)
                    {
                        foreach (ManagementObject instance in allProductCollection)
                        {
                            // The first product sets the text and each later one is appended after
                            // ", ". For example, products A at version 1.2 and B at version 3.4
                            // give "A 1.2, B 3.4". A null version leaves only a trailing space
                            // after the name.
                            if (!string.IsNullOrEmpty(AntiVirusProduct))
                            {
                                AntiVirusProductName = instance["displayName"].ToString();
                                AntiVirusFilePath = instance["pathToSignedProductExe"].ToString();
                                AntiVirusVersion = GetAntiVirusVersion(AntiVirusFilePath);
                                AntiVirusProductName = AntiVirusProductName + " " + AntiVirusVersion;
                                AntiVirusProduct = AntiVirusProduct + ", " + AntiVirusProductName;
                            }
                            else
                            {
                                AntiVirusProduct = instance["displayName"].ToString();
                                AntiVirusFilePath = instance["pathToSignedProductExe"].ToString();
                                AntiVirusVersion = GetAntiVirusVersion(AntiVirusFilePath);
                                AntiVirusProduct = AntiVirusProduct + " " + AntiVirusVersion;
                            }

                        }
                    }
                }
                catch { }

            }
            catch { }
        }

        /// <summary>
        /// Returns the ProductVersion of the product's executable, or null when no existing file
        /// can be found or reading it throws.
        /// </summary>
        public string GetAntiVirusVersion(string AntiVirusFilePath)
        {
            try
            {
                String filepath = string.Empty;
                if (File.Exists(AntiVirusFilePath) == true)
                {
                    filepath = AntiVirusFilePath;
                }
                else if (AntiVirusFilePath.Contains("%ProgramFiles%") == true)
                {
                    // A path that still contains the unexpanded %ProgramFiles% token is rebuilt by
                    // hand: everything after the last '%' is appended to the system drive's
                    // Program Files folder. For example, "%ProgramFiles%\Vendor\av.exe" on system
                    // drive C: becomes "C:\Program Files\Vendor\av.exe".
                    int slashIndex = AntiVirusFilePath.LastIndexOf('%');
                    AntiVirusFilePath = AntiVirusFilePath.Substring(slashIndex + 1);
                    String defPath = Environment.ExpandEnvironmentVariables("%systemdrive%") + @"\Program Files" + AntiVirusFilePath;
                    if (File.Exists(defPath) == true)
                    {
                        filepath = defPath;
                    }
                    else
                    {
                        // The Program Files(x86) variant is taken without checking it here; the
                        // File.Exists test below decides whether a version is returned.
                        filepath = Environment.ExpandEnvironmentVariables("%systemdrive%") + @"\Program Files(x86)" + AntiVirusFilePath;

                    }
                }
                // A path that matched neither branch is still empty at this point, fails this
                // check and yields null.
                if (File.Exists(filepath) == true)
                {
                    return System.Diagnostics.FileVersionInfo.GetVersionInfo(filepath).ProductVersion;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

        }

        public void XMLParse()
        {
            string InstallInfoXml = "InstallInfo.xml";

            XmlDocument allInstalledVersion = new XmlDocument();
            allInstalledVersion.Load(InstallInfoXml);

            XmlNodeList NodeList = allInstalledVersion.GetElementsByTagName("AntiVirus");
            // The AntiVirus element has only its first child written, and that child receives the
            // whole combined list.
            NodeList[0].ChildNodes[0].InnerText = AntiVirusProduct;

            allInstalledVersion.Save(InstallInfoXml);
        }
    }
}
