using System;
using System.Reflection;
using System.Threading;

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

        /// <summary>
        /// One process holds the assistant, its window, the ERP sessions and the probes. Under Mono each open wss
        /// connection (SuperSocket.ClientEngine over SslStream) keeps a pool thread, and the pool starts one thread
        /// per core at once: on two cores the probes' clients, which reconnect every second, could take every thread
        /// after a short stall. Here the pool starts up to 64 at once.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void StartPoolThreadsAtOnce()
        {
            ThreadPool.SetMinThreads(64, 64);
        }
    }
}
