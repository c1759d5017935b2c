using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Tests
{
    // On Linux, a WinRT call that the code makes and catches (ApplicationData.Current, for one) has
    // WinRT.Runtime create its module object; its constructor fails (there is no COM here) and its
    // finalizer then fails again on the finalizer thread, which ends the test host. Give WinRT.Runtime
    // a module object without a finalizer before any test runs, so such a call fails only where it is made.
    internal static class WinRTOnLinux
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            Type module = Type.GetType("WinRT.WinRTModule, WinRT.Runtime", true);
            object instance = RuntimeHelpers.GetUninitializedObject(module);
            GC.SuppressFinalize(instance);
            module.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, instance);
        }
    }
}
