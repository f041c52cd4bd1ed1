using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BioGate.Tests;

/// <summary>
/// Points LocalApplicationData at a fresh temp folder before any service is made, so no test touches a real profile.
/// </summary>
internal static class TestEnvironment
{
    public static string DataHome { get; private set; } = string.Empty;

    /// <summary>
    /// Module initializers run once when the assembly loads, before any test type is touched, so
    /// every service resolves LocalApplicationData to the temp folder.
    /// </summary>
    [ModuleInitializer]
    internal static void Initialize()
    {
        DataHome = Directory.CreateTempSubdirectory("biogate-tests-").FullName;
        // .NET reads XDG_DATA_HOME on Linux and LOCALAPPDATA on Windows, so both are set.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", DataHome);
    }

    public static int FreePort()
    {
        // Port 0 lets the OS pick an unused port, which is released again before returning so the
        // caller can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
