/*
 * Copies the value names under each product's Keys registry subkey into InstallInfo.xml, attaching
 * each one to the version element it belongs to. InstallLocation derives a short version string
 * from fixed character positions of each name and filters the names by their first and last
 * characters. It then calls XMLParse, which finds version elements whose Version attribute
 * contains that string and appends a Key element to their first child. It relies on
 * DashboardPlatform having already created those version elements, each with a Keys element first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using Microsoft.Win32;
using System.Xml;

namespace InstallInfoGenerator
{
    class DashboardPlatformKeys
    {
        string CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        RegistryKey key;
        string versionInstalled;
        /// <summary>
        /// This Method finds whether the Dashboard Platform Keys Value Is Installed 
        /// If Installed it calls the Parse Method
        /// </summary>
        /// <remarks> This method find Directly from Registry  </remarks>
        public void InstallLocation()
        {
            string registryPath = string.Empty;
            string rootNodeName = string.Empty;
            string[] platform = { "DashboardServer", "DashboardPlatformSDK" };
            foreach (var currentPlatform in platform)
            {
                registryPath = currentPlatform.Equals("DashboardServer") ? "SOFTWARE\\Syncfusion\\Dashboard Server\\Keys" : "SOFTWARE\\Syncfusion\\Dashboard Platform SDK\\Keys";
                rootNodeName = currentPlatform.Equals("DashboardServer") ? "DashboardServerStudios" : "DashboardPlatformSDKStudios";
                string makeVersionString = string.Empty;
                key = Registry.LocalMachine.OpenSubKey(registryPath);
                if (key != null)
                {
                    // Value names, not values, are read; the empty name of the key's default value
                    // is skipped below.
                    foreach (var DashboardPlatformKey in key.GetValueNames())
                    {
                        if(DashboardPlatformKey != null && DashboardPlatformKey != string.Empty)
                        {
                            makeVersionString = DashboardPlatformKey.Trim();
                            char[] charArray = makeVersionString.ToCharArray();
                            string version = string.Empty;
                            // The version comes from fixed positions of the trimmed name. If index
                            // 4 is 'e', characters 2, 6 and 10 are joined with dots, so characters
                            // '4', '1' and '2' give "4.1.2". Otherwise characters 2 and 4 form a
                            // two-digit first part, and characters 8 and 12 give the rest. Names
                            // shorter than 11 or 13 characters throw here, and the exception
                            // reaches Main's catch, which skips all later collectors.
                            if (charArray[4] == 'e')
                            {
                                version = charArray[2] + "." + charArray[6] + "." + charArray[10];
                            }
                            else
                            {
                                version = charArray[2].ToString() + charArray[4] + "." + charArray[8] + "." + charArray[12];

                            }
                            #region allow only corresponding keys for Metro/HTML5 development
                            // Only names that begin with '@', 'M', 'E', 'U' or 'S' and end in '='
                            // are written; all others are dropped after their version is computed.
                            if (makeVersionString.StartsWith("@") || makeVersionString.StartsWith("M") || makeVersionString.StartsWith("E") || makeVersionString.StartsWith("U") || makeVersionString.StartsWith("S"))
                            {
                                if (makeVersionString.EndsWith("="))
                                {
                                    if (makeVersionString.StartsWith("M") || makeVersionString.StartsWith("U") || makeVersionString.StartsWith("E") || makeVersionString.StartsWith("S"))
                                    {
                                        string readValue = string.Empty;

                                        // For the letter-prefixed names, the first two characters
                                        // are removed and the rest is Base64-decoded as ASCII
                                        // text. The version is then recomputed from that text with
                                        // the same position rules, replacing the one taken from
                                        // the raw name. Invalid Base64 throws FormatException.
                                        byte[] data = Convert.FromBase64String(makeVersionString.Remove(0, 2));
                                        readValue = ASCIIEncoding.ASCII.GetString(data);
                                        charArray = readValue.ToCharArray();
                                        if (charArray[4] == 'e')
                                        {
                                            version = charArray[2] + "." + charArray[6] + "." + charArray[10];
                                        }
                                        else
                                        {
                                            version = charArray[2].ToString() + charArray[4] + "." + charArray[8] + "." + charArray[12];
                                        }

                                        // The raw trimmed name, not the decoded text, is what gets
                                        // stored as the key.
                                        XMLParse(version, makeVersionString, rootNodeName);
                                    }
                                    else
                                    {
                                        // Names starting with '@' keep the version taken directly
                                        // from the name.
                                        XMLParse(version, makeVersionString, rootNodeName);
                                    }
                                }
                            }

                            #endregion
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This method parse the Dashboard Platform Key and Version in to InstallInfo.xml file
        /// </summary>
        /// <param name="version">Installed Dashboard Platform Version</param> 
        /// <param name="key">Installed Dashboard Platform Keys</param> 
        /// <see cref="InstallLocation"/>
        public void XMLParse(string version, string key, string rootNodeName)
        {
            string xmlFile = "InstallInfo.xml";
            XmlDocument allInstalledVersion = new XmlDocument();
            allInstalledVersion.XmlResolver = null;
            allInstalledVersion.Load(xmlFile);
            XmlElement createNode;
            // Assumes the document holds at least one root element; node[0] is null otherwise.
            XmlNodeList node = allInstalledVersion.SelectNodes("//" + rootNodeName);
            foreach (XmlNode versionNodes in node[0].ChildNodes)
            {
                // The MinimalInstall element sits among the version elements and has no Version
                // attribute, so it is passed over; every other child must carry one.
                if (versionNodes != null && versionNodes.Name != "MinimalInstall")
                {
                    XmlNodeReader reader = new XmlNodeReader(versionNodes);
                    reader.Read();
                    versionInstalled = reader.GetAttribute("Version");
                    reader.Close();
                    #region Changes To Write Keys to correct versions
                    if (versionInstalled.Contains(version))
                    {
                       
                        createNode = allInstalledVersion.CreateElement("Key");
                        createNode.InnerText = key;
                        // FirstChild is the Keys element that DashboardPlatform creates first in
                        // each version element.
                        versionNodes.FirstChild.AppendChild(createNode);
                        allInstalledVersion.Save(xmlFile);

                    }
                    #endregion
                }
            }
        }
    }

}
