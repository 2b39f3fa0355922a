using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace InstallInfoGenerator.Tests
{
    /// <summary>The antivirus section, through the WMI stand-in's instances in the registry.</summary>
    public class AntiVirusTests : Machine
    {
        const string SecurityCenter2 = @"SOFTWARE\stubs\WMI\root\SecurityCenter2";
        const string SecurityCenter = @"SOFTWARE\stubs\WMI\root\SecurityCenter";

        [Fact]
        public void ProductsAreWrittenWithTheVersionsOfTheirExes()
        {
            string exe = Path.Combine(Folder, "InstallInfo.exe");
            // Defender's exe is the program itself, a file that exists, so its product version is
            // expected; Other's path names no file and leaves its version empty.
            Product(SecurityCenter2, "Defender", "Windows Defender", exe);
            Product(SecurityCenter2, "Other", "Other AV", @"%ProgramFiles%\Other\av.exe");

            Run("false", "install");

            // The section is one string of products joined by ", ", so the test splits and sorts
            // it; a product without a version keeps the space after its name.
            string[] products = Node("AntiVirus", 0).Split(new[] { ", " }, System.StringSplitOptions.None).OrderBy(product => product).ToArray();
            Assert.Equal(new[] { "Other AV ", "Windows Defender " + FileVersionInfo.GetVersionInfo(exe).ProductVersion }, products);
        }

        [Fact]
        public void SecurityCenterIsAskedWhenSecurityCenter2HasNoProducts()
        {
            // A value under SecurityCenter2 creates that namespace key, so Connect succeeds but
            // the AntivirusProduct class there is empty, which is what sends the program to
            // SecurityCenter.
            Set(SecurityCenter2 + @"\FirewallProduct\Firewall", "displayName", "Firewall");
            Product(SecurityCenter, "Legacy", "Legacy AV", "/nowhere/av.exe");

            Run("false", "install");

            Assert.Equal("Legacy AV ", Node("AntiVirus", 0));
        }

        static void Product(string wmiNamespace, string instance, string displayName, string exe)
        {
            Set(wmiNamespace + @"\AntivirusProduct\" + instance, "displayName", displayName);
            Set(wmiNamespace + @"\AntivirusProduct\" + instance, "pathToSignedProductExe", exe);
        }
    }
}
