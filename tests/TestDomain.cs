using System;
using System.Reflection;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace EltaRia.Tests
{
    internal static class TestDomain
    {
        /// <summary>
        /// The program builds its paths as BaseDirectory + "App_Data\...", since .NET Framework ends the base
        /// directory with a separator. The xunit runner under Mono gives the tests' domain a base without one;
        /// this adds it before any test runs.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void EndBaseDirectoryWithSeparator()
        {
            var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            if (!setup.ApplicationBase.EndsWith("/"))
            {
                setup.ApplicationBase += "/";
            }
        }
    }
}
