// Stand-in for Xam.Plugin.Connectivity: the device is connected unless switched off, by a test
// or by the setting VALLAZA_OFFLINE=1, so the app's offline branches can be run.
using System;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected { get; set; } = Environment.GetEnvironmentVariable("VALLAZA_OFFLINE") != "1";
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }
}
