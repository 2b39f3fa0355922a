/*
 * Base class of the tests: each test instance gets a fresh temporary Root holding Folder, with
 * copies of InstallInfo.exe and its template. It also points %windir% at Root\Windows and empties
 * SOFTWARE in Mono's file registry. Helpers write registry values and files, run the exe under
 * mono with its output captured, and read the XML it writes. Dispose removes Root. The registry,
 * current directory and environment are shared by all tests in the process, so the assembly
 * attribute runs the tests one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallInfoGenerator.Tests
{
    /// <summary>
    /// A machine described by Mono's file registry (MONO_REGISTRY_PATH) and the files of a temporary folder,
    /// in which InstallInfo.exe runs beside its template as users run it.
    /// </summary>
    public abstract class Machine : IDisposable
    {
        /// <summary>
        /// The registry folder is named by process id, so concurrent test runs don't share it.
        /// Every InstallInfo.exe started by Run inherits this variable and so sees the values the
        /// test wrote.
        /// </summary>
        static Machine()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "InstallInfo.Tests.Registry." + Process.GetCurrentProcess().Id));
        }

        /// <summary>The folder above the program's, which also holds %windir% and the port finder.</summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "InstallInfo.Tests." + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Root\InstallInfo, where the exe, its template, InstallInfo.xml and InstallInfo.log live.
        /// </summary>
        protected readonly string Folder;

        /// <summary>
        /// Standard output of the most recent Run, or null before any.
        /// </summary>
        protected string Output;

        protected Machine()
        {
            Folder = Path.Combine(Root, "InstallInfo");
            Directory.CreateDirectory(Folder);
            // In-process calls to the program's classes then resolve relative paths against
            // Folder, as the exe does when started with Folder as its working directory.
            Directory.SetCurrentDirectory(Folder);
            Environment.SetEnvironmentVariable("windir", Path.Combine(Root, "Windows"));
            // Deletes the values left by the previous test; false stops it from throwing when
            // SOFTWARE doesn't exist yet.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            foreach (string file in new[] { "InstallInfo.exe", "InstallInfoTemplate.xml" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Folder, file));
            }
        }

        /// <summary>
        /// CreateSubKey creates every missing key on the path. The value's type picks the registry
        /// kind: an int becomes a DWORD (the setup State, the SP values) and a string a string
        /// value.
        /// </summary>
        protected static void Set(string path, string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>Creates a file (its name may hold the backslashes that the code joins with) and gives its folder.</summary>
        protected string Touch(string folder, string name)
        {
            string path = Path.Combine(Folder, folder);
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, name), "");
            return path;
        }

        protected int Run(params string[] args)
        {
            // Each argument is wrapped in quotes so that empty ones and ones with spaces stay
            // single arguments; arguments holding quotes are not escaped.
            ProcessStartInfo start = new ProcessStartInfo("mono", "InstallInfo.exe " + string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a child that fills the pipe can't
                // block on it while the test waits for its exit.
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        protected string Node(string group, int index, string file = "InstallInfo.xml")
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(Folder, file));
            // Takes the first element named group and the child at index in document order, as the
            // template lays them out; a missing file, group or index throws rather than giving "".
            return document.GetElementsByTagName(group)[0].ChildNodes[index].InnerText;
        }

        protected XmlNodeList Select(string xpath)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(Folder, "InstallInfo.xml"));
            return document.SelectNodes(xpath);
        }

        public void Dispose()
        {
            // Only the files go; the registry is cleared by the next test's constructor instead.
            Directory.Delete(Root, true);
        }
    }
}
