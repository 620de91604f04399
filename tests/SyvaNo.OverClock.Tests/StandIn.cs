using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ActiveXService;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyvaNo.OverClock.Tests
{
    /// <summary>
    /// The service stand-in, started in this process on a free port with the default state, and
    /// registered as PortNumber; Dispose stops it and puts PortNumber back.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string KeyName = "HKEY_LOCAL_MACHINE\\SOFTWARE\\MSI\\ActiveX_Service";

        public readonly Service Service;
        public readonly int Port;
        private readonly object oldPort = Registry.GetValue(KeyName, "PortNumber", null);

        public StandIn(string version = "1.0.0", bool register = true)
        {
            Service = new Service(Service.LoadState(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "state.json")));
            Service.State.version = version;
            Port = FreePort();
            Service.Start(Port);
            if (register) Service.RegisterPort(Port);
        }

        public string this[string flag]
        {
            get { lock (Service.State) return Service.State.flags[flag]; }
            set { lock (Service.State) Service.State.flags[flag] = value; }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Waits up to five seconds for the condition, as the registry watch polls.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        public void Dispose()
        {
            Service.Stop();
            if (oldPort != null) Service.RegisterPort((int)oldPort);
            else using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MSI\\ActiveX_Service", true)) key.DeleteValue("PortNumber", false);
        }
    }
}
