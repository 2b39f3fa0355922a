/*
 * Runs InstallInfo.exe with different argument lists and checks what it prints and writes: the
 * usage text, the three port messages, the minimal-install flag, the IIS Express port, and the IIS
 * port and site name. Tests for the IIS port refresh also set up a port finder and IIS's
 * configuration under Root. The last two tests call the program's IISExpress and IIS port checks
 * in-process, without running the exe.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace InstallInfoGenerator.Tests
{
    /// <summary>Program's arguments: usage, the minimal-install flag, the port arguments and the IIS port refresh; the two port checks.</summary>
    public class ArgumentsTests : Machine
    {
        [Fact]
        public void FewerThanTwoArgumentsPrintTheUsageAndWriteNothing()
        {
            // The usage path still exits with 0, so only the output and the missing
            // InstallInfo.xml show that the run stopped.
            Assert.Equal(0, Run("false"));

            Assert.Contains("Please Pass the Correct number of arguments", Output);
            Assert.False(File.Exists(Path.Combine(Folder, "InstallInfo.xml")));
        }

        [Theory]
        [InlineData("", "The website port number is empty.")]
        [InlineData("80a", "The given port number is not valid.")]
        [InlineData("70000", "The port number value exceeds the limit.")]
        public void BadPortsPrintTheirMessageAndWriteNothing(string port, string message)
        {
            // Run quotes each argument, so the empty string reaches the program as a real third
            // argument rather than disappearing.
            Assert.Equal(0, Run("false", "install", port));

            Assert.Contains(message, Output);
            Assert.False(File.Exists(Path.Combine(Folder, "InstallInfo.xml")));
        }

        [Fact]
        public void IISExpressPortIsStoredInTheTemplate()
        {
            // The port is stored as a number: "08080" comes back as "8080" in the template as well
            // as in the output, so the next run starts from it.
            Run("false", "install", "08080");

            Assert.Equal("8080", Node("IIS", 9, "InstallInfoTemplate.xml"));
            Assert.Equal("8080", Node("IIS", 9));
        }

        [Fact]
        public void IISPortAndSiteNameAreStoredAndKeptByALaterRun()
        {
            Run("false", "install", "8080", "DashboardSite");
            // The second run passes no port or site, yet IIS children 10 and 11 still hold them,
            // so the first run's values must persist between runs.
            Run("false", "install");

            Assert.Equal("DashboardSite", Node("IIS", 10));
            Assert.Equal("8080", Node("IIS", 11));
        }

        [Fact]
        public void MinimalInstallFlagIsWrittenIntoBothStudios()
        {
            Run("true", "install");

            Assert.Equal("True", Node("DashboardServerStudios", 0));
            Assert.Equal("True", Node("DashboardPlatformSDKStudios", 0));
        }

        [Fact]
        public void IISPortIsRefreshedThroughThePortFinder()
        {
            // The install folder holds Microsoft.Web.Management.dll.
            Set(@"SOFTWARE\Microsoft\INetStp", "InstallPath", Touch("iis", "Microsoft.Web.Management.dll"));
            ApplicationHost();
            string finder = Path.Combine(Root, "Find Dashboard IIS Port Number", "FindDashboardIISPortNo.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(finder));
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "FindDashboardIISPortNo.exe"), finder);
            // The finder is run as a file on this system, so it needs the execute bit before the
            // program can start it.
            Process.Start("chmod", "+x \"" + finder + "\"").WaitForExit();
            // On this file system the backslashes in "..\Find Dashboard IIS Port Number\..." are
            // not separators, so Path.Combine yields one oddly named file inside Folder. The link
            // gives that name to the finder, so a path built with backslashes from the program's
            // folder still reaches it.
            Process.Start("ln", "-s \"" + finder + "\" \"" + Path.Combine(Folder, @"..\Find Dashboard IIS Port Number\FindDashboardIISPortNo.exe") + "\"").WaitForExit();

            Run("false", "install", "8080", "DashboardSite");
            // The stored site is DashboardSite, whose http binding is on 9090. The finder skips
            // its https 443 binding, and the refreshed port replaces 8080 in both the output and
            // the template.
            Run("false", "install");

            Assert.Equal("9090", Node("IIS", 11));
            Assert.Equal("9090", Node("IIS", 11, "InstallInfoTemplate.xml"));
        }

        [Fact]
        public void PortIsValidUnlessAListenerHoldsIt()
        {
            // Port 0 lets the system pick a free port; while the listener holds it the check
            // fails, and after Stop the same port passes.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();

            Assert.False(IISExpress.isPortNoValid(port));
            listener.Stop();
            Assert.True(IISExpress.isPortNoValid(port));
            Assert.False(IISExpress.isPortNoValid("80a"));
        }

        [Fact]
        public void IISPortIsFoundInAnHttpBindingOnly()
        {
            ApplicationHost();

            // The asserts show which ports are reported as taken: any port of an http binding,
            // whatever its address or host part, such as 9090, 8081 and 8082. The https-only 443
            // and the unused 9091 count as free.
            Assert.False(IIS.IsFindIISPortNumber("9090"));
            Assert.True(IIS.IsFindIISPortNumber("443"));
            Assert.True(IIS.IsFindIISPortNumber("9091"));
            Assert.False(IIS.IsFindIISPortNumber("8081"));
            Assert.False(IIS.IsFindIISPortNumber("8082"));
        }

        /// <summary>IIS's configuration: a default site on port 80, DashboardSite on https 443 and http 9090,
        /// and a site on one address's port 8081 and one host's port 8082.</summary>
        void ApplicationHost()
        {
            string config = Path.Combine(Root, "Windows", "System32", "inetsrv", "config");
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "applicationHost.config"),
                "<configuration><system.applicationHost><sites>" +
                "<site name=\"Default Web Site\"><bindings><binding protocol=\"http\" bindingInformation=\"*:80:\" /></bindings></site>" +
                "<site name=\"DashboardSite\"><bindings><binding protocol=\"https\" bindingInformation=\"*:443:\" />" +
                "<binding protocol=\"http\" bindingInformation=\"*:9090:\" /></bindings></site>" +
                "<site name=\"Other\"><bindings><binding protocol=\"http\" bindingInformation=\"127.0.0.1:8081:\" />" +
                "<binding protocol=\"http\" bindingInformation=\"*:8082:other.example\" /></bindings></site>" +
                "</sites></system.applicationHost></configuration>");
        }
    }
}
