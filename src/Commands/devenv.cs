/*
 * Finds devenv.exe for Visual Studio 2017, 2015, 2013 and 2012 and writes the paths into the first
 * VSIDE element of InstallInfo.xml. The 2017 path comes from the Visual Studio setup configuration
 * COM API through GetVS2017InstallationPath. The older paths come from InstallDir values under
 * HKLM\SOFTWARE\Microsoft\VisualStudio\<version>. IDE() runs DevenvInfo before XMLParse, because
 * XMLParse only copies fields. Failures of the setup API are written to InstallInfo.log in the
 * working directory and yield an empty path.
 */
using System;
using Microsoft.Win32;
using System.IO;
using Microsoft.VisualStudio.Setup.Configuration;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Runtime.InteropServices;

namespace InstallInfoGenerator
{
    internal class Devenv
    {
        private string installDir;
        private RegistryKey key;
        [DllImport("Microsoft.VisualStudio.Setup.Configuration.Native.dll", ExactSpelling = true)]
        private static extern int GetSetupConfiguration([MarshalAs(UnmanagedType.Interface), Out] out ISetupConfiguration configuration, IntPtr reserved);

        string is2017installedPath;
        string is2015installedPath;
        string is2013installedPath;
        string is2012installedPath;

        public void IDE()
        {
            DevenvInfo();
            XMLParse();
        }

        public void DevenvInfo()
        {           
            is2017installedPath = GetVS2017InstallationPath();
            // The 2017 result is kept only if Common7\IDE\devenv.exe exists under the install
            // root; otherwise the field becomes an empty string.
            if (System.IO.File.Exists(System.IO.Path.Combine(is2017installedPath, @"Common7\IDE\devenv.exe")))
            {
                is2017installedPath = System.IO.Path.Combine(is2017installedPath, @"Common7\IDE\devenv.exe");
            }
            else
            {
                is2017installedPath = string.Empty;
            }

            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0");
            if (key != null)
            {
                installDir = (string)key.GetValue("InstallDir");
                // The stored path joins InstallDir and devenv.exe with no separator, so it relies
                // on the registry value ending in a backslash; the existence check inserts one
                // itself.
                if (!string.IsNullOrEmpty(installDir) && File.Exists(string.Format("{0}\\devenv.exe", installDir)))
                    is2015installedPath = installDir + @"devenv.exe";
            }

            // Key 12.0 is Visual Studio 2013 and 11.0 is Visual Studio 2012, matching the fields
            // they fill.
            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\12.0");
            if (key != null)
            {
                installDir = (string)key.GetValue("InstallDir");
                if (File.Exists(String.Format("{0}\\devenv.exe", installDir)))
                    is2013installedPath = installDir + @"devenv.exe";
            }

            key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\11.0");
            if (key != null)
            {
                installDir = (string)key.GetValue("InstallDir");
                if (File.Exists(String.Format("{0}\\devenv.exe", installDir)))
                    is2012installedPath = installDir + @"devenv.exe";

            }

        }

        /// <summary>
        /// Enumerates setup instances one at a time and returns the installation path of the first
        /// instance whose state includes the Local flag, or an empty string when none qualifies.
        /// </summary>
        public static string GetVS2017InstallationPath()
        {
            try
            {
                var query = GetQuery();
                // If GetQuery returned null, this call throws and control ends in the catch below,
                // which logs the error and returns an empty string.
                var e = ((ISetupConfiguration2)query).EnumAllInstances();

                int fetched;
                var instances = new ISetupInstance[1];
                string instPath = string.Empty;

                do
                {
                    // Next fills at most one slot, and fetched drops to 0 once the enumeration is
                    // exhausted, which ends the loop.
                    e.Next(1, instances, out fetched);
                    if (fetched > 0)
                    {
                        ISetupInstance2 ins = (ISetupInstance2)instances[0];
                        if ((ins.GetState() & InstanceState.Local) == InstanceState.Local)
                        {
                            instPath = ins.GetInstallationPath();
                            break;
                        }
                    }
                } while (fetched > 0);
                return instPath;
            }
            catch (Exception ex)
            {
                // The log is appended to when it exists and created otherwise; each entry holds a
                // timestamp, the exception message and a line of 65 asterisks.
                if (File.Exists("InstallInfo.log"))
                    File.AppendAllText("InstallInfo.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("InstallInfo.log", "Date Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));

                return string.Empty;
            }
        }

        private static ISetupConfiguration GetQuery()
        {
            try
            {
                // If creating the SetupConfiguration COM object fails, the exception is logged the
                // same way and null is returned to the caller.
                return new SetupConfiguration();
            }
            catch (Exception Ex)
            {
                if (File.Exists("InstallInfo.log"))
                    File.AppendAllText("InstallInfo.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + Ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("InstallInfo.log", "Date Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + Ex.Message.ToString() + "\r\n\r\n" + new string('*', 65));

                return null;
            }
        }
       

        public void XMLParse()
        {
            string InstallInfoXml = "InstallInfo.xml";

            XmlDocument allInstalledVersion = new XmlDocument();
            allInstalledVersion.Load(InstallInfoXml);

            XmlNodeList NodeList = allInstalledVersion.GetElementsByTagName("VSIDE");
            // VSIDE children 0 to 3 receive the 2017, 2015, 2013 and 2012 paths, in that order.
            NodeList[0].ChildNodes[0].InnerText = is2017installedPath;
            NodeList[0].ChildNodes[1].InnerText = is2015installedPath;
            NodeList[0].ChildNodes[2].InnerText = is2013installedPath;
            NodeList[0].ChildNodes[3].InnerText = is2012installedPath;

            allInstalledVersion.Save(InstallInfoXml);
        }
    }
}
