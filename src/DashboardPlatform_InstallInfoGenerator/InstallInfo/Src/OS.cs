/*
 * Detects the Windows edition, service pack, version number and processor architecture and writes
 * them into the OS element of InstallInfo.xml. OSInformation first runs OSInfo, which fills four
 * string fields from Environment.OSVersion, the registry and an environment variable. It then runs
 * XMLParse, which copies those fields into the OS element's first four children in a fixed order.
 * OSInfo catches its own errors, appends them to OSdetails.log and leaves unset fields null, so
 * XMLParse still runs and writes whatever was set.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;

namespace InstallInfoGenerator
{
    class OS
    {
        /// <summary>
        /// Set the Objects to store the OS details
        /// </summary>
        string operatingSystem, servicePack, OSVersion, OSArchitecture;

        /// <summary>
        /// Calls the OSInfo method that gets the OS properties and assigns them to the XML file
        /// </summary>
        /// <see cref="OSInfo"/>
        public void OSInformation()
        {
            // OSInfo must run first, because XMLParse only copies the fields OSInfo fills.
            OSInfo();
            XMLParse();
        }
    
        /// <summary>
        /// This Method get the Installed OS platform
        /// </summary>
        /// <see cref="OSInformation"/>
        public void OSInfo()
        {
            try
            {               
                OperatingSystem virtualMachineOSVersion = Environment.OSVersion; // Gets OS details
                Version version = virtualMachineOSVersion.Version;
                OSVersion = version.ToString();
                string windowsVersion = string.Empty;
                // The registry ProductName is checked before the version numbers because
                // Environment.OSVersion can report 6.2 on Windows 8.1 and later for an application
                // without a compatibility manifest.
                RegistryKey windowsCurrentVersion = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                if (windowsCurrentVersion != null)
                    windowsVersion = (string)windowsCurrentVersion.GetValue("ProductName");
                // Any product name containing "10" counts, e.g. "Windows 10 Pro" gives "Windows
                // 10"; "8.1" is tested only after that.
                if (!string.IsNullOrEmpty(windowsVersion) && windowsVersion.Contains("10"))
                {
                    operatingSystem = "Windows 10";
                }
                else if (!string.IsNullOrEmpty(windowsVersion) && windowsVersion.Contains("8.1"))
                {
                    operatingSystem = "Windows 8.1";
                }
                else
                {
                    // Fallback keyed on platform, then major and minor version, and for 6.1 and
                    // 6.2 also the build number; e.g. 6.1.7601 gives "Windows 7". Combinations not
                    // listed, such as 10.0 with no readable product name, leave operatingSystem
                    // null.
                    switch (virtualMachineOSVersion.Platform)
                    {
                        case PlatformID.Win32Windows:
                            switch (version.Minor)
                            {
                                case 0:
                                    operatingSystem = "Windows 95";
                                    break;
                                case 10:
                                    operatingSystem = "Windows 98";
                                    break;
                                case 90:
                                    operatingSystem = "Windows Me";
                                    break;
                            }
                            break;
                        case PlatformID.Win32NT:
                            switch (version.Major)
                            {
                                case 3:
                                    operatingSystem = "Windows NT 3.51";
                                    break;

                                case 4:
                                    operatingSystem = "Windows NT 4.0";
                                    break;

                                case 5:
                                    if (version.Minor == 0)
                                    {
                                        operatingSystem = "Windows 2000";
                                    }
                                    else if (version.Minor == 1)
                                    {
                                        operatingSystem = "Windows XP";
                                    }
                                    else if (version.Minor == 2)
                                    {
                                        operatingSystem = "Windows Server 2003";
                                    }
                                    break;
                                case 6:
                                    if (version.Minor == 0)
                                    {
                                        operatingSystem = "Windows Vista";
                                    }
                                    else if (version.Minor == 1 && version.Build.ToString() == "7600" )
                                    {
                                        operatingSystem = "Windows Server 2008 R2";
                                    }
                                    else if (version.Minor == 1 && version.Build.ToString() == "7601")
                                    {
                                        operatingSystem = "Windows 7";
                                    }
                                    else if (version.Minor == 2 && (version.Build.ToString() == "8400" || version.Build.ToString() == "9200"))
                                    {
                                        operatingSystem = "Windows 8";
                                    }
                                    break;
                            }
                            break;
                    }
                }
                // An unset operatingSystem is null, and null is not equal to "", so this block
                // also runs when no name matched.
                if (operatingSystem != "")
                {
                    // ServicePack is an empty string when no service pack is installed.
                    servicePack = virtualMachineOSVersion.ServicePack;

                    // ProgramFiles(x86) is defined on 64-bit Windows for both 32-bit and 64-bit
                    // processes, so its presence marks the system as x64.
                    if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
                    { OSArchitecture = "x64"; }
                    else { OSArchitecture = "x86"; }
                }
            }
            catch(Exception exception)
            {
                // The log file is in the working directory. Each entry holds a timestamp, the
                // exception message and a 65-asterisk separator, with leading blank lines only
                // when appending.
                if (File.Exists("OSdetails.log"))
                {
                    File.AppendAllText("OSdetails.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : "+exception.Message.ToString()+"\r\n\r\n" + new String('*', 65));
                }
                else
                {
                    File.WriteAllText("OSdetails.log", "Date Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + exception.Message.ToString() + "\r\n\r\n" + new String('*', 65));
                }
            }
        }
    
        /// <summary>
        /// This Method writes the operating system details to the InstallInfo.Xml file
        /// </summary>
        /// <see cref="OSInformation"/>
        public void XMLParse()
        {
            string xmlFile = "InstallInfo.xml";
            XmlDocument allInstalledVersion = new XmlDocument();
            allInstalledVersion.XmlResolver = null;
            // The file name is relative, so the XML file is resolved against the current working
            // directory.
            allInstalledVersion.Load(xmlFile);
            XmlNodeList osNodes = allInstalledVersion.GetElementsByTagName("OS");
            // Children are addressed by position: 0 name, 1 service pack, 2 version, 3
            // architecture. The template's OS element must hold at least four child nodes in that
            // order; whitespace between them is not kept as nodes, because the document loads
            // without PreserveWhitespace.
            osNodes[0].ChildNodes[0].InnerText = operatingSystem;
            osNodes[0].ChildNodes[1].InnerText = servicePack;
            osNodes[0].ChildNodes[2].InnerText = OSVersion;
            osNodes[0].ChildNodes[3].InnerText = OSArchitecture;
            allInstalledVersion.Save(xmlFile);
        }
    }
}
