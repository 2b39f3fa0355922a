using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace InstallInfoGenerator.Tests
{
    /// <summary>The plain machine scan, `InstallInfo.exe false install`, one section a test.</summary>
    public class ScanTests : Machine
    {
        [Fact]
        public void DashboardVersionsGetTheirPathsAndTheKeysThatNameThem()
        {
            string key124 = "M:" + Convert.ToBase64String(Encoding.ASCII.GetBytes("xx1y2yyy4yyy0yyz"));
            foreach (string product in new[] { "Dashboard Server", "Dashboard Platform SDK" })
            {
                // Each version's key holds its install path as the default (unnamed) value.
                Set(@"SOFTWARE\Syncfusion\" + product + @"\12.4.0.20", "", "/opt/" + product + "/12.4");
                Set(@"SOFTWARE\Syncfusion\" + product + @"\12.3.0.10", "", "/opt/" + product + "/12.3");
            }
            Set(@"SOFTWARE\Syncfusion\Dashboard Server\Keys", key124, "");
            // Of these three Platform SDK names, only the one starting with @ and ending with = is
            // expected in the output. One lookalike lacks the =, and the other has a different
            // first character.
            Set(@"SOFTWARE\Syncfusion\Dashboard Platform SDK\Keys", "@a1b2cde4fgh0i=", "");
            Set(@"SOFTWARE\Syncfusion\Dashboard Platform SDK\Keys", "@a1b2cde4fgh0i", "");
            Set(@"SOFTWARE\Syncfusion\Dashboard Platform SDK\Keys", "Xa1b2cde4fgh0i=", "");

            Run("false", "install");

            Assert.Equal("/opt/Dashboard Server/12.4", Select("//DashboardServer[@Version='12.4.0.20']/InstalledPath")[0].InnerText);
            Assert.Equal("/opt/Dashboard Server/12.3", Select("//DashboardServer[@Version='12.3.0.10']/InstalledPath")[0].InnerText);
            Assert.Equal(key124, Select("//DashboardServer[@Version='12.4.0.20']/Keys/Key")[0].InnerText);
            Assert.Empty(Select("//DashboardServer[@Version='12.3.0.10']/Keys/Key"));
            Assert.Equal("/opt/Dashboard Platform SDK/12.4", Select("//DashboardPlatformSDK[@Version='12.4.0.20']/InstalledPath")[0].InnerText);
            Assert.Equal("/opt/Dashboard Platform SDK/12.3", Select("//DashboardPlatformSDK[@Version='12.3.0.10']/InstalledPath")[0].InnerText);
            Assert.Equal("@a1b2cde4fgh0i=", ((XmlNode)Assert.Single(Select("//DashboardPlatformSDK/Keys/Key"))).InnerText);
            Assert.Empty(Select("//DashboardPlatformSDK[@Version='12.3.0.10']/Keys/Key"));

            // A version already listed gets the path in its own node, whether it is listed first or last.
            foreach (string version in new[] { "12.4.0.20", "12.3.0.10" })
            {
                // The nodes from the run already list both versions, so each call adds a second
                // InstalledPath inside the matching node instead of a new DashboardServer node;
                // the counts below check both.
                new DashboardPlatform().XMLParseInstalled(version, "InstalledPath", "/opt/again", "DashboardServer", "DashboardServerStudios");
            }
            Assert.Equal(2, Select("//DashboardServer").Count);
            Assert.Equal(2, Select("//DashboardServer[@Version='12.4.0.20']/InstalledPath").Count);
            Assert.Equal(2, Select("//DashboardServer[@Version='12.3.0.10']/InstalledPath").Count);
        }

        [Fact]
        public void FrameworksGetVersionServicePackMSBuildAndPublicAssemblies()
        {
            Set(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client", "Version", "4.5.50709");
            // The tools path keeps its trailing backslash, and node 2 is expected as that path
            // followed directly by Msbuild.exe.
            Set(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\4.0", "MSBuildToolsPath", Touch("", @"fw4\\Msbuild.exe") + @"/fw4\");
            Directory.CreateDirectory(Path.Combine(Folder, @"vs11\PublicAssemblies"));
            // InstallDir has no trailing separator, and node 3 is expected as InstallDir with
            // "PublicAssemblies" appended directly.
            Set(@"SOFTWARE\Microsoft\VisualStudio\11.0", "InstallDir", Path.Combine(Folder, "vs11"));
            Set(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "Version", "3.5.30729.4926");
            Set(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "SP", 1);
            // Version 2.0 gets no Version value, and its node 0 is expected to hold the key's
            // name, "v2.0.50727".
            Set(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727", "SP", 2);

            Assert.Equal(0, Run("false", "install"));

            Assert.Equal("4.5.50709", Node("Framework40", 0));
            Assert.Equal(Folder + @"/fw4\Msbuild.exe", Node("Framework40", 2));
            Assert.Equal(Path.Combine(Folder, "vs11") + "PublicAssemblies", Node("Framework40", 3));
            Assert.Equal("3.5.30729.4926", Node("Framework35", 0));
            Assert.Equal("1", Node("Framework35", 1));
            Assert.Equal("v2.0.50727", Node("Framework20", 0));
            Assert.Equal("2", Node("Framework20", 1));
        }

        [Fact]
        public void WithoutFramework40TheErrorIsLoggedTheRestWrittenAndTheRunFails()
        {
            // Without the v4 key, an error is logged and the run exits with 1. The browser and IIS
            // host name sections are still written.
            Set(@"SOFTWARE\Mozilla\Mozilla Firefox", "CurrentVersion", "68.0 (x64 en-US)");

            Assert.Equal(1, Run("false", "install"));

            Assert.Contains("Error Details : ", File.ReadAllText(Path.Combine(Folder, "InstallInfo.log")));
            Assert.Equal("68", Node("Browsers", 1));
            Assert.Equal("localhost", Node("IIS", 12));
        }

        [Fact]
        public void BrowsersGetTheirVersionsAndOperaOnlyIn32BitProcesses()
        {
            // Only the first two parts of the IE version are expected, "11.0"; Firefox's "68.0
            // (x64 en-US)" comes back as "68".
            Set(@"SOFTWARE\Microsoft\Internet Explorer", "Version", "11.0.9600.18860");
            Set(@"SOFTWARE\Mozilla\Mozilla Firefox", "CurrentVersion", "68.0 (x64 en-US)");
            // Opera's command line points at the program itself, so its file version is the one
            // expected, but only in a 32-bit process; otherwise the node is empty.
            Set(@"SOFTWARE\Opera Software", "Last CommandLine", Path.Combine(Folder, "InstallInfo.exe"));
            Set(@"SOFTWARE\Apple Computer, Inc.\Safari", "Version", "5.1.7");

            Run("false", "install");

            Assert.Equal("11.0", Node("Browsers", 0));
            Assert.Equal("68", Node("Browsers", 1));
            Assert.Equal(IntPtr.Size == 4 ? FileVersionInfo.GetVersionInfo(Path.Combine(Folder, "InstallInfo.exe")).ProductVersion : "", Node("Browsers", 2));
            Assert.Equal("5.1.7", Node("Browsers", 3));
        }

        [Fact]
        public void IISAndIISExpressGetTheirPathsAndTheHostName()
        {
            Set(@"SOFTWARE\Microsoft\INetStp", "VersionString", "Version 7.5");
            // Touch returns Folder, so InstallPath is Folder/iis, and the touched file's name
            // starts with "iis\" inside Folder.
            Set(@"SOFTWARE\Microsoft\INetStp", "InstallPath", Touch("", @"iis\Microsoft.Web.Management.dll") + "/iis");
            Set(@"SOFTWARE\Microsoft\IISExpress\10.0", "InstallPath", "/opt/iisexpress10");
            Set(@"SOFTWARE\Microsoft\IISExpress\8.0", "InstallPath", "/opt/iisexpress8");

            Run("false", "install");

            // IIS node 0 stays empty although VersionString is set.
            Assert.Equal("", Node("IIS", 0));
            Assert.Equal(Folder + "/iis", Node("IIS", 1));
            Assert.Equal("/opt/iisexpress10", Node("IIS", 5));
            Assert.Equal("/opt/iisexpress8", Node("IIS", 6));
            Assert.Equal("localhost", Node("IIS", 12));
        }

        [Fact]
        public void MVCGetsItsPathsAndTheVS2017WebWorkload()
        {
            Set(@"SOFTWARE\Microsoft\ASP.NET MVC 4\Runtime", "InstallPath", "/opt/mvc4");
            Set(@"SOFTWARE\Microsoft\ASP.NET MVC 4\Visual Studio 2010", "InstallPath", "/opt/mvc4vs2010");
            Set(@"SOFTWARE\Microsoft\ASP.NET Web Stack 5\Package Manager", "InstallPath", "/opt/mvc5");
            // The instance holds the NetWeb workload, which makes ASPMVC node 4 "True"; node 2 has
            // no registry key and stays empty.
            VisualStudio2017("vs2017", "/opt/vs2017", InstanceStateRegistered, "Microsoft.VisualStudio.Workload.NetWeb");

            Run("false", "install");

            Assert.Equal("/opt/mvc4", Node("ASPMVC", 0));
            Assert.Equal("/opt/mvc4vs2010", Node("ASPMVC", 1));
            Assert.Equal("", Node("ASPMVC", 2));
            Assert.Equal("/opt/mvc5", Node("ASPMVC", 3));
            Assert.Equal("True", Node("ASPMVC", 4));
        }

        [Fact]
        public void OSGetsItsNameAndArchitecture()
        {
            // "Windows 8.1 Pro" is expected as "Windows 8.1", and a set ProgramFiles(x86) is
            // expected to give "x64".
            Set(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "Windows 8.1 Pro");
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", "/opt/x86");
            try
            {
                Run("false", "install");
            }
            finally
            {
                // The variable is inherited by every later Run in this process, so it is cleared
                // even when the run throws.
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
            }

            Assert.Equal("Windows 8.1", Node("OS", 0));
            Assert.Equal(Environment.OSVersion.Version.ToString(), Node("OS", 2));
            Assert.Equal("x64", Node("OS", 3));
        }

        [Fact]
        public void VisualStudioGetsTheDevenvPathsThatExist()
        {
            // Touch gives Folder/vs2017, and the devenv file's name inside it is
            // "Common7\IDE\devenv.exe", the suffix the node is expected to end with.
            string vs2017 = Touch("vs2017", @"Common7\IDE\devenv.exe");
            VisualStudio2017("vs2017", vs2017, InstanceStateLocal, "Microsoft.VisualStudio.Workload.CoreEditor");
            Set(@"SOFTWARE\Microsoft\VisualStudio\14.0", "InstallDir", Touch("", @"vs14\\devenv.exe") + @"/vs14\");
            // This InstallDir holds no devenv file, and VSIDE node 3 is expected empty.
            Set(@"SOFTWARE\Microsoft\VisualStudio\11.0", "InstallDir", Folder + @"/vs11\");

            Run("false", "install");

            Assert.Equal(vs2017 + @"/Common7\IDE\devenv.exe", Node("VSIDE", 0));
            Assert.Equal(Folder + @"/vs14\devenv.exe", Node("VSIDE", 1));
            Assert.Equal("", Node("VSIDE", 3));

            // With the file gone and the registry unchanged, node 0 empties, so only devenv paths
            // that exist are written.
            File.Delete(vs2017 + @"/Common7\IDE\devenv.exe");
            Run("false", "install");
            Assert.Equal("", Node("VSIDE", 0));
        }

        [Fact]
        public void GetVS2017InstanceTellsWhetherAnInstanceHasTheWorkload()
        {
            VisualStudio2017("vs2017", "/opt/vs2017", InstanceStateRegistered, "Microsoft.VisualStudio.Workload.Universal");

            // The Universal workload answers "UWP" and NetWeb answers "MVC", as these asserts and
            // the ones after the second instance show.
            Assert.True(VS2017Instance.GetVS2017Instance("UWP"));
            Assert.False(VS2017Instance.GetVS2017Instance("MVC"));

            // Whichever instance comes last, the other one's workload counts too.
            VisualStudio2017("vs2019", "/opt/vs2019", InstanceStateRegistered, "Microsoft.VisualStudio.Workload.NetWeb");
            Assert.True(VS2017Instance.GetVS2017Instance("UWP"));
            Assert.True(VS2017Instance.GetVS2017Instance("MVC"));
        }

        const int InstanceStateLocal = 1, InstanceStateRegistered = 2;

        /// <summary>An instance of the setup stand-in, with one workload and one component.</summary>
        static void VisualStudio2017(string id, string installationPath, int state, string workload)
        {
            string instance = @"SOFTWARE\stubs\VisualStudio\Setup\Instances\" + id;
            Set(instance, "InstallationPath", installationPath);
            Set(instance, "State", state);
            // Each instance also lists the Web component, so only the workload differs between
            // tests.
            Set(instance + @"\Packages", workload, "Workload");
            Set(instance + @"\Packages", "Microsoft.VisualStudio.Component.Web", "Component");
        }
    }
}
