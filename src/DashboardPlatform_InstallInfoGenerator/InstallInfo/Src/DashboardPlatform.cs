/*
 * Records which Dashboard Server and Dashboard Platform SDK versions the registry lists, and where
 * each is installed, into InstallInfo.xml. InstallLocation walks the version subkeys under each
 * product's registry key and hands each version and its path to XMLParseInstalled.
 * XMLParseInstalled reloads the XML file, adds or extends a version element under the product's
 * studios root, and saves the file again. Because every call reloads and saves the file, elements
 * written for one version are visible when the next is processed. Each new version element gets a
 * Keys element as its first child, which DashboardPlatformKeys later fills, so this class must run
 * first.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using System.Xml;

namespace InstallInfoGenerator
{
    /// <summary>
    /// This Class is to Write the Installed Dashboard Platform Version in to the InstallInfo.xml file
    /// </summary>
    class DashboardPlatform
    {
        string CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        string isstudioLocation;

        /// <summary>
        /// key holds the product's root registry key and tempKey the version subkey being read;
        /// both are reassigned on every pass.
        /// </summary>
        RegistryKey key, tempKey;
        string path;
        string versionInstalled;

        int checkSiblingNode;

        /// <summary>
        /// This Method finds whether the Dashboard Platform and Dashboard Service Platform is installed.
        /// If Installed it calls the Parse Method to enter the Installed Version and Their Locaiton
        /// </summary>
        /// <remarks> This method find Directly from Registry  </remarks>
        public void InstallLocation()
        {
            string registryPath = string.Empty;
            string rootNodeName = string.Empty;
            // Each entry picks both the registry key to read and the XML root element to write
            // under, e.g. "DashboardServer" maps to the Dashboard Server key and the
            // DashboardServerStudios element.
            string[] platform = { "DashboardServer", "DashboardPlatformSDK" };
            foreach (var currentPlatform in platform)
            {
                registryPath = currentPlatform.Equals("DashboardServer") ? "SOFTWARE\\Syncfusion\\Dashboard Server" : "SOFTWARE\\Syncfusion\\Dashboard Platform SDK";
                rootNodeName = currentPlatform.Equals("DashboardServer") ? "DashboardServerStudios" : "DashboardPlatformSDKStudios";
                // OpenSubKey returns null when the product key is absent, so a product that is not
                // installed is skipped without error.
                key = Registry.LocalMachine.OpenSubKey(registryPath);
                if (key != null)
                {
                    foreach (var DashboardPlatformVersion in key.GetSubKeyNames())
                    {
                        #region Changes to resolve XML Read Write Exception
                        // Subkeys named "keys" or "Keys", and any casing of "port no", are not
                        // version entries and are skipped; every other subkey name is taken as a
                        // version string.
                        if (DashboardPlatformVersion != "keys" && DashboardPlatformVersion.ToLower() != "port no" && DashboardPlatformVersion != "Keys" && DashboardPlatformVersion.ToLower() != "port no")
                        {
                            tempKey = Registry.LocalMachine.OpenSubKey(registryPath + "\\" + DashboardPlatformVersion);
                            // Reads the subkey's default (unnamed) value as the install path; a
                            // missing or non-string value yields null.
                            path = tempKey.GetValue("") as string;
                            isstudioLocation = path;
                            XMLParseInstalled(DashboardPlatformVersion, "InstalledPath", isstudioLocation, currentPlatform, rootNodeName);
                        }
                        #endregion
                    }
                }
            }
        }
        /// <summary>
        /// This Method Parse the Installed Dashboard Platform Version to InstallInfo.xml file
        /// </summary>
        /// <param name="version">Installed Dashboard Platform Version</param>
        /// <param name="PathType">Name of the path element</param>
        /// <param name="path">Active Environment Directory of Dashboard Studio</param>
        /// <see cref="InstallLocation"/>
        public void XMLParseInstalled(string version, string PathType, string path, string platform, string rootNodeName)
        {
            string xmlFile = "InstallInfo.xml";
            XmlDocument allInstalledVersion = new XmlDocument();
            // A null XmlResolver stops the loader from fetching external DTDs or entities that the
            // file refers to.
            allInstalledVersion.XmlResolver = null;
            allInstalledVersion.Load(xmlFile);
            string attributeName = "Version";
            XmlElement createNode;
            XmlElement childNode;
            // Selects every element named after the root (e.g. DashboardServerStudios) anywhere in
            // the document; the loop below writes into each one found.
            XmlNodeList node = allInstalledVersion.SelectNodes("//" + rootNodeName);
            versionInstalled = null;
            foreach (XmlNode studiosNode in node)
            {
                // platformNode starts as the element at index checkSiblingNode among all elements
                // named after the product; it only gates the version search and is replaced by the
                // matching version element when one is found.
                XmlNode platformNode = allInstalledVersion.GetElementsByTagName(platform)[checkSiblingNode];
                // Only the first root element's children are searched, even when the outer loop is
                // on a later root.
                foreach (XmlNode versionNode in node[0].ChildNodes)
                {
                    if(platformNode != null)
                    {
                        XmlNodeReader reader = new XmlNodeReader(versionNode);
                        // Read positions the reader on the version node itself, so GetAttribute
                        // reads that node's Version attribute; nodes without one give null.
                        reader.Read();
                        versionInstalled = reader.GetAttribute("Version");
                        reader.Close();
                        if (versionInstalled == version)
                        {
                            platformNode = versionNode;
                            break;
                        }
                    }
                }
                {
                    if (versionInstalled != version)
                    {                        
                        createNode = allInstalledVersion.CreateElement(platform);
                        createNode.SetAttribute(attributeName, version);
                        childNode = allInstalledVersion.CreateElement("Keys");
                        createNode.AppendChild(childNode);
                        childNode = allInstalledVersion.CreateElement(PathType);
                        childNode.InnerText = path;
                        createNode.AppendChild(childNode);
                        studiosNode.AppendChild(createNode);
                    }
                    else
                    {
                        // For a version that is already listed, only a further path element is
                        // added to the existing element.
                        childNode = allInstalledVersion.CreateElement(PathType);
                        childNode.InnerText = path;
                        platformNode.AppendChild(childNode);
                    }
                }
            }
            allInstalledVersion.Save(xmlFile);
        }

    }
}
