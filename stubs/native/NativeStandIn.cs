// Compiled into the 001 assembly. Off Windows, Module1's imports of Windows and MSVC libraries
// (KERNEL32.dll, ole32.dll, OLEAUT32.dll, MSVCR100.dll, ...) resolve to the native stand-in built from
// winstandin.c, which exports only the functions Module1's utility, bookkeeping and helpers reach; any other import stays unresolved
// (EntryPointNotFoundException). On Windows nothing changes.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal static class NativeStandIn
{
#pragma warning disable CA2255 // the resolver must be in place before Module1 first runs
    [ModuleInitializer]
    internal static void Register()
    {
        if (!OperatingSystem.IsWindows())
        {
            NativeLibrary.SetDllImportResolver(typeof(NativeStandIn).Assembly, Resolve);
        }
    }

    private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
        return NativeLibrary.Load(Path.Combine(Path.GetDirectoryName(assembly.Location), "libwinstandin.so"));
    }
}
