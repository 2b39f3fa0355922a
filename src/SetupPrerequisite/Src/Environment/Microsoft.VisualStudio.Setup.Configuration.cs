/*
 * Declares managed views of the Visual Studio setup configuration COM interfaces, used to
 * enumerate installed instances and their packages. Each interface is bound to its native
 * counterpart by its GUID and is IUnknown-based. The runtime therefore maps its methods to vtable
 * slots purely by their order in the declaration. Casting an object to one of these interfaces
 * performs a QueryInterface for that GUID.
 */
namespace Microsoft.VisualStudio.Setup.Configuration
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;

    /// <summary>
    /// COM enumerator: Next fills up to celt entries of rgelt and reports in pceltFetched how many
    /// it filled, which is 0 once the list is exhausted.
    /// </summary>
    [ComImport, Guid("6380BCFF-41D3-4B2E-8B2E-BF8A6810C848"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumSetupInstances
    {
        void Next([In, MarshalAs(UnmanagedType.U4)] int celt, [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.Interface), Out] Microsoft.VisualStudio.Setup.Configuration.ISetupInstance[] rgelt, [MarshalAs(UnmanagedType.U4)] out int pceltFetched);
    }

    /// <summary>
    /// Methods must stay in native order, because inserting or reordering one would send calls to
    /// the wrong native method.
    /// </summary>
    [ComImport, Guid("89143C9A-05AF-49B0-B717-72E218A2185C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupInstance2 : Microsoft.VisualStudio.Setup.Configuration.ISetupInstance
    {
        // COM interop lays out the vtable from this interface's own methods, so ISetupInstance's come first.
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstanceId();
        /// <summary>
        /// FILETIME holds the install time as two 32-bit halves of a count of 100-nanosecond
        /// intervals.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.FILETIME GetInstallDate();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationName();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationPath();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationVersion();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDisplayName([In, MarshalAs(UnmanagedType.U4)] int lcid);
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDescription([In, MarshalAs(UnmanagedType.U4)] int lcid);
        [return: MarshalAs(UnmanagedType.BStr)]
        string ResolvePath([In, MarshalAs(UnmanagedType.LPWStr)] string pwszRelativePath);
        /// <summary>
        /// The unsigned 32-bit state is marshaled directly into the InstanceState flags.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        Microsoft.VisualStudio.Setup.Configuration.InstanceState GetState();
        /// <summary>
        /// Returns a SAFEARRAY of IUnknown pointers, marshaled into an array of package references.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)]
        Microsoft.VisualStudio.Setup.Configuration.ISetupPackageReference[] GetPackages();
    }

    /// <summary>
    /// Each method returns a BSTR describing one package, such as its id or its type.
    /// </summary>
    [ComImport, Guid("DA8D8A16-B2B6-4487-A2F1-594CCCCD6BF5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupPackageReference
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetVersion();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetChip();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetLanguage();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetBranch();
        /// <summary>
        /// Keeps the native name, so on this interface it hides object.GetType and returns the
        /// package type as text.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetType();
    }

    /// <summary>
    /// Reached from a configuration object by a cast, which queries for this GUID.
    /// </summary>
    [ComImport, Guid("26AAB78C-4A60-49D6-AF3B-3C35BC93365D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupConfiguration2 : Microsoft.VisualStudio.Setup.Configuration.ISetupConfiguration
    {
        // COM interop lays out the vtable from this interface's own methods, so ISetupConfiguration's come first.
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.VisualStudio.Setup.Configuration.IEnumSetupInstances EnumInstances();
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.VisualStudio.Setup.Configuration.ISetupInstance GetInstanceForCurrentProcess();
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.VisualStudio.Setup.Configuration.ISetupInstance GetInstanceForPath([In, MarshalAs(UnmanagedType.LPWStr)] string path);
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.VisualStudio.Setup.Configuration.IEnumSetupInstances EnumAllInstances();
    }

    /// <summary>
    /// No methods are declared on these three interfaces; they serve as types for casts and
    /// parameters, and the derived interface declares the methods in slot order.
    /// </summary>
    [ComImport, Guid("42843719-DB4C-46C2-8E7C-64F1816EFD5B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupConfiguration
    {
    }

    [ComImport, Guid("B41463C3-8866-43B5-BC33-2B0676F7F42E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupInstance
    {
    }

    [ComImport, Guid("42B21B78-6192-463E-87BF-D577838F1D5C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetupHelper
    {
    }

    /// <summary>
    /// Flags: an instance's state can combine several bits, so callers test one bit with a mask.
    /// </summary>
    [Flags]
    public enum InstanceState : uint
    {
        None = 0,
        Local = 1,
        Registered = 2,
        NoRebootRequired = 4,
        /// <summary>
        /// All bits are set, so a Complete instance passes any single-flag test such as Registered.
        /// </summary>
        Complete = uint.MaxValue,
    }
}
