/*
 * Reports whether a registered Visual Studio instance has the workload for a given platform: "mvc"
 * for the web workload or "uwp" for the Universal workload. GetVS2017Instance enumerates all
 * instances through the setup configuration COM API and asks GetInstanceWorkload for a matching
 * workload id. It keeps the first non-empty id and compares it to the platform. Failures are
 * appended to InstallInfo.log and reported as false.
 */
using Microsoft.VisualStudio.Setup.Configuration;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

public class VS2017Instance
{
    [DllImport("Microsoft.VisualStudio.Setup.Configuration.Native.dll", ExactSpelling = true)]
    static extern int GetSetupConfiguration([MarshalAs(UnmanagedType.Interface)] out ISetupConfiguration configuration, IntPtr reserved);

    /// <summary>
    /// The platform is compared case-insensitively; any value other than mvc or uwp yields false.
    /// </summary>
    public static bool GetVS2017Instance(string platform)
    {
        try
        {

            var query = GetQuery();
            // If GetQuery returned null, this cast gives null and the call throws, which the catch
            // turns into a logged false.
            var e = ((ISetupConfiguration2)query).EnumAllInstances();
            var helper = (ISetupHelper)query;
            int fetched;
            var instances = new ISetupInstance[1];
            string instanceWorkload = string.Empty;
            // Instances are fetched one at a time; only the first non-empty workload id is kept,
            // but enumeration runs to the end.
            do
            {
                e.Next(1, instances, out fetched);
                if (fetched > 0 && instanceWorkload == string.Empty)
                    instanceWorkload = GetInstanceWorkload(instances[0], helper, platform);
            }
            while (fetched > 0);
            e.Next(1, instances, out fetched);
            // For mvc the id must equal the web workload id exactly, while for uwp containment is
            // enough.
            if (instanceWorkload.Equals("Microsoft.VisualStudio.Workload.NetWeb") && platform.ToLower().Equals("mvc"))
            {
                return true;
            }
            else if (instanceWorkload.Contains("Microsoft.VisualStudio.Workload.Universal") && platform.ToLower().Equals("uwp"))
            {
                return true;
            }
            return false;
        }
        catch (Exception Ex)
        {
            if (File.Exists("InstallInfo.log"))
            {
                File.AppendAllText("InstallInfo.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + Ex.Message.ToString() + "\r\n\r\n" + new String('*', 65));
            }
            else
            {
                File.WriteAllText("InstallInfo.log", "Date Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + Ex.Message.ToString() + "\r\n\r\n" + new String('*', 65));
            }
            return false;
        }
    }

    private static string GetInstanceWorkload(ISetupInstance instance, ISetupHelper helper, string platform)
    {
        var instance2 = (ISetupInstance2)instance;
        var state = instance2.GetState();

        // Only instances with the Registered flag count: state 3 (Local | Registered) gives 3 & 2
        // = 2 and passes, while state 1 does not.
        if ((state & InstanceState.Registered) == InstanceState.Registered)
        {
            return GetWorkload(instance2.GetPackages(), platform);
        }
        return string.Empty;
    }

    private static string GetWorkload(ISetupPackageReference[] packages, string platform)
    {
        // GetType here is the interface's string-returning method, which hides object.GetType.
        // Only packages whose type is "Workload" in any casing are examined, in id order. The
        // first whose lowercased id contains the platform's workload name is returned.
        foreach (var package in packages
            .Where(package => string.Equals(package.GetType(), "Workload", StringComparison.OrdinalIgnoreCase))
            .OrderBy(package => package.GetId()))
        {
            if (package.GetId().ToLower().Contains("microsoft.visualstudio.workload.netweb") && platform.ToLower().Equals("mvc"))
            {
                return package.GetId();
            }
            if (package.GetId().ToLower().Contains("microsoft.visualstudio.workload.universal") && platform.ToLower().Equals("uwp"))
            {
                return package.GetId();
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Creates the setup configuration COM object; if creation fails, the error is logged and null
    /// is returned.
    /// </summary>
    private static ISetupConfiguration GetQuery()
    {
        try
        {
            return new SetupConfiguration();
        }
        catch (Exception Ex)
        {
            if (File.Exists("InstallInfo.log"))
            {
                File.AppendAllText("InstallInfo.log", "\r\n\r\nDate Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + Ex.Message.ToString() + "\r\n\r\n" + new String('*', 65));
            }
            else
            {
                File.WriteAllText("InstallInfo.log", "Date Time : " + DateTime.Now.ToString() + "\r\n\r\nError Details : " + Ex.Message.ToString() + "\r\n\r\n" + new String('*', 65));
            }
            return null;
        }
    }
}
