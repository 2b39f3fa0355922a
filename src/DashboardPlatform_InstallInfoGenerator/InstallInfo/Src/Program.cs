/*
 * Command-line entry point that rebuilds InstallInfo.xml from InstallInfoTemplate.xml and fills it
 * with details of the machine. Main parses the minimal-install flag and the mode, then records an
 * IIS or IIS Express port and site name into the template. These come from the arguments, or from
 * the previous InstallInfo.xml plus a helper executable. Main then replaces InstallInfo.xml with a
 * fresh copy of the template, and writing port data into the template first is what carries it
 * into the new file. Each collector loads, edits and saves InstallInfo.xml in turn, so their order
 * matters where one fills elements another created.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace InstallInfoGenerator
{
    class Program
    {
        /// <summary>
        /// Variable to get args in GACTool
        /// </summary>
        public static string GACProcessArgs;

        /// <summary>
        /// Variable to check minimial installation
        /// </summary>
        static string isMinimalInstalled = null;

        static bool argsStatus = false;

        /// <summary>
        ///  To Finf Whether the Products are installed
        /// </summary>
        static string framework = string.Empty;

        #region Changes for Solution Runner
        /// <summary>
        /// Main returns 1 only when this is true; exceptions caught in Main do not set it.
        /// </summary>
        public static bool IsException = false;
        #endregion

        /// <summary>
        /// Port read from the IIS element of the previous InstallInfo.xml, before that file is
        /// replaced.
        /// </summary>
        public static string PortNo = string.Empty;
        /// <summary>
        /// This Methods Calls the Installed Dashboard Platform, Dashboard ServicePlatform,IIS,OS, Framework, IDE,IIS Express,Dashboard Platform Keys,ASP.Net MVC
        /// </summary>
        /// <param name="args"></param>
        /// <remarks>Calls the InstallLocation Method to to find the Installed Dashboard Platform and Dashboard ServicePlatform</remarks>
        /// <remarks>Calls the DashboardPlatformKeys Method to find the Dashboard Platform Keys</remarks>
        /// <remarks>Calls the Framework Method  to find the Installed Framework Version </remarks>
        /// <remarks>Calls the Browser Method to find the Default and Installed Browser Version</remarks>
        /// <remarks>Calls the IIS Method to find theIis Version Installed and Applciation Pool</remarks>
        /// <remarks>Calls the IISExpress Method to find the Installed IIS Express Version</remarks>
        /// <remarks>Calls the ASPMVC Method to find the Installed ASP.Net MVC Version</remarks>
        /// <remarks>Calls the OSInformation Method to find the Installed OS Details</remarks>
        /// <remarks>Calls the Devenv Method to find the Installed IDE</remarks> 
        static int Main(string[] args)
        {
            // At least two arguments are required: the minimal-install flag and the mode. A third
            // is a port and a fourth a site name. Too few arguments print a message and still exit
            // with 0.
            if (args.Length < 2)
            {
                Console.WriteLine("Please Pass the Correct number of arguments");
                return 0;
            }
            try
            {
                // Any first argument other than "true" in some casing counts as "False"; a second
                // argument other than install, remove or reinstall leaves GACProcessArgs null.
                if (args[0].ToLower().Equals("true"))
                {
                    isMinimalInstalled = "True";
                }
                else
                {
                    isMinimalInstalled = "False";
                }

                if (args[1].ToLower().Equals("install"))
                {
                    GACProcessArgs = "install";
                    argsStatus = true;
                }
                else if (args[1].ToLower().Equals("remove"))
                {
                    GACProcessArgs = "remove";
                    argsStatus = true;
                }
                else if (args[1].ToLower().Equals("reinstall"))
                {
                    GACProcessArgs = "reinstall";
                    argsStatus = true;
                }
                // With three arguments the port goes to IIS Express; with four it goes to IIS
                // together with the site name. Two, or five or more, arguments take the IIS
                // auto-detection path below.
                if (args.Length == 3 || args.Length == 4)
                {
                    if (String.IsNullOrEmpty(args[2]))
                    {
                        Console.WriteLine("The website port number is empty. Please enter a valid port number.");
                        return 0;
                    }
                    // Only digits are allowed, so signs, spaces and decimal points are rejected
                    // before Double.Parse runs.
                    if (!Regex.IsMatch(args[2], @"^[0-9]+$"))
                    {
                        Console.WriteLine("The given port number is not valid. Please enter a valid port number.");
                        return 0;
                    }
                    // Accepts 1 through 65535; "0" and "70000" are both rejected.
                    if (Double.Parse(args[2]) > 65535 || Double.Parse(args[2]) <= 0)
                    {
                        Console.WriteLine("The port number value exceeds the limit. Please enter a valid port number.");
                        return 0;
                    }
                    if (args.Length == 3)
                    {
                        // Parsing and reprinting drops leading zeros, e.g. "08080" becomes "8080".
                        args[2] = Double.Parse(args[2]).ToString();
                        XMLParsesIISExpress(args[2]);
                    }
                    else
                    {
                        args[2] = Double.Parse(args[2]).ToString();
                        XMLParsesIIS(args[2], args[3]);
                    }
                }
                else
                {
                    // Without port arguments, IIS is probed only when its management library is
                    // present.
                    if (isIISInstalled())
                    {                        
                        // Reads child 11 of the IIS element in the InstallInfo.xml left by the
                        // previous run; this happens before that file is replaced.
                        PortNo = GetPortNo(11, "IIS");
                        // When no port was stored, the template's port node is set to the empty
                        // string.
                        if (string.IsNullOrEmpty(PortNo))
                        {
                            XMLParsesIIS(PortNo);
                        }                      

                      string  portNo  = string.Empty;
                      // The path is relative to the working directory; the helper is given the
                      // site name stored in child 10 of the previous IIS element.
                      if (File.Exists(@"..\Find Dashboard IIS Port Number\FindDashboardIISPortNo.exe"))
                      {

                          Process process = new Process()
                           {
                               StartInfo =
                               {
                                   UseShellExecute = false,
                                   RedirectStandardOutput = true,
                                   FileName = "..\\Find Dashboard IIS Port Number\\FindDashboardIISPortNo.exe",
                                   Arguments = GetPortNo(10, "IIS"),
                                   WindowStyle = ProcessWindowStyle.Hidden

                               }
                           };
                          process.Start();

                          // Output is read fully before WaitForExit, so a full output pipe cannot
                          // stall the child process.
                          string sitedetails = process.StandardOutput.ReadToEnd();
                          process.WaitForExit();
                          // Every non-digit character is removed, e.g. "Port : 8080\r\n" becomes
                          // "8080"; digits elsewhere in the output are joined in as well.
                          portNo = Regex.Replace(sitedetails, "[^0-9]+", string.Empty);
                      }

                      // The template is updated only when the helper's port differs from the
                      // stored one. If the helper is absent, portNo stays empty, and a stored port
                      // is replaced by the empty string.
                      if (PortNo != portNo)
                      {
                          XMLParsesIIS(portNo);
                      }
                        
                    }   
                }
                // The collectors run only when the template could be copied; otherwise nothing
                // more is written.
                if (IsReplaceInstallInfoXMLFile())
                {  
                XMLParsesMinimalInstall(isMinimalInstalled);
                // DashboardPlatform must precede DashboardPlatformKeys, which writes into the Keys
                // element of the version elements DashboardPlatform creates.
                DashboardPlatform DashboardPlatform = new DashboardPlatform();
                DashboardPlatform.InstallLocation();
                DashboardPlatformKeys DashboardPlatformKeys = new DashboardPlatformKeys();
                DashboardPlatformKeys.InstallLocation();
                Framework Framework = new Framework();
                Framework.Frameworkinstalled();
                Browser br = new Browser();
                br.Browsers();
                IIS iis = new IIS();
                iis.IISInformation();
                IISExpress iexpress = new IISExpress();
                iexpress.IISExpressInformation();
                ASPMVC asp = new ASPMVC();
                asp.MVC();
                OS OS = new OS();
                OS.OSInformation();
                Devenv env = new Devenv();
                env.IDE();
                CheckAntiVirus antiVirus = new CheckAntiVirus();
                antiVirus.AntiVirusInformation();
                }
            }
            catch (Exception)
            {

            }
            // An exception in any step above skips the remaining collectors and does not change
            // the exit code.
            if (IsException)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns true only when the template exists and was copied. An existing InstallInfo.xml
        /// is deleted first, because File.Copy without overwrite throws on an existing target. If
        /// only InstallInfo.xml exists, it is deleted and false is returned.
        /// </summary>
        private static bool IsReplaceInstallInfoXMLFile()
        {
            bool IsInstallSuccess = false;
            if (File.Exists("InstallInfo.xml"))
            {
                File.Delete("InstallInfo.xml");

                if (File.Exists("InstallInfoTemplate.xml"))
                {
                    File.Copy("InstallInfoTemplate.xml", "InstallInfo.xml");
                    IsInstallSuccess = true;
                }
            }
            else if (File.Exists("InstallInfoTemplate.xml"))
            {
                File.Copy("InstallInfoTemplate.xml", "InstallInfo.xml");
                IsInstallSuccess = true;
            }

            return IsInstallSuccess;
        }

        /// <summary>
        /// Writes the port into child 11 and, when a site name is given, that name into child 10 of
        /// the template's first IIS element; GetPortNo reads the same positions. Errors such as a
        /// missing IIS element or too few children are swallowed.
        /// </summary>
        public static void XMLParsesIIS(string portNumber, string siteName)
        {
            try
            {
                string xmlFile = "InstallInfoTemplate.xml";
                if (File.Exists(xmlFile))
                {
                    XmlDocument allInstalledVersion = new XmlDocument();
                    allInstalledVersion.XmlResolver = null;
                    allInstalledVersion.Load(xmlFile);
                    XmlNodeList iisNodes = allInstalledVersion.GetElementsByTagName("IIS");
                    iisNodes[0].ChildNodes[11].InnerText = portNumber;
                    if (!String.IsNullOrEmpty(siteName))
                    {
                        iisNodes[0].ChildNodes[10].InnerText = siteName;
                    }
                    allInstalledVersion.Save(xmlFile);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Port-only form; the empty site name leaves child 10 unchanged.
        /// </summary>
        public static void XMLParsesIIS(string portNumber)
        {
            XMLParsesIIS(portNumber, "");
        }

        /// <summary>
        /// The IIS Express port is kept in child 9 of the same IIS element.
        /// </summary>
        public static void XMLParsesIISExpress(string portNumber)
        {
            try
            {
                string xmlFile = "InstallInfoTemplate.xml";
                if (File.Exists(xmlFile))
                {
                    XmlDocument allInstalledVersion = new XmlDocument();
                    allInstalledVersion.XmlResolver = null;
                    allInstalledVersion.Load(xmlFile);
                    XmlNodeList iisNodes = allInstalledVersion.GetElementsByTagName("IIS");
                    iisNodes[0].ChildNodes[9].InnerText = portNumber;
                    allInstalledVersion.Save(xmlFile);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the text of every MinimalInstall element in InstallInfo.xml; any error is ignored.
        /// </summary>
        public static void XMLParsesMinimalInstall(string minimalInstall)
        {
            try
            {
                string xmlFile = "InstallInfo.xml";
                XmlDocument allInstalledVersion = new XmlDocument();
                allInstalledVersion.XmlResolver = null;
                allInstalledVersion.Load(xmlFile);
                foreach (XmlNode MinimalInstall in allInstalledVersion.GetElementsByTagName("MinimalInstall"))
                {
                    MinimalInstall.InnerText = minimalInstall;
                }
                allInstalledVersion.Save(xmlFile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the text of child nodeLevel of the first element named tagname. It returns an
        /// empty string when the file is missing, cannot be loaded, or lacks that element or child.
        /// </summary>
        public static string GetPortNo(int nodeLevel, string tagname)
        {
            string xmlFile = "InstallInfo.xml";            
            if (File.Exists(xmlFile))
            {
                try
                {
                    XmlDocument allInstalledVersion = new XmlDocument();
                    allInstalledVersion.XmlResolver = null;
                    allInstalledVersion.Load(xmlFile);
                    return allInstalledVersion.GetElementsByTagName(tagname)[0].ChildNodes[nodeLevel].InnerText;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// IIS counts as installed only when the INetStp key has a non-empty InstallPath that
        /// contains Microsoft.Web.Management.dll. A missing key, a non-string value (the cast
        /// throws) or any other error gives false.
        /// </summary>
        public static bool isIISInstalled()
        {
            RegistryKey iisKey;
            string iisInstallPath = string.Empty;
            iisKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\INetStp");
            if (iisKey != null)
            {
                try
                {
                    iisInstallPath = (string)iisKey.GetValue("InstallPath");
                    if (String.IsNullOrEmpty(iisInstallPath))
                    {
                        return false;
                    }
                    else
                    {
                        if (File.Exists(Path.Combine(iisInstallPath, "Microsoft.Web.Management.dll")))
                        {
                            return true;
                        }
                         return false;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
    }
}
