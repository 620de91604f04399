// Stand-in for the ActiveX service, the local HTTP service that drives the hardware and that
// this machine lacks; not the real service. It answers the library's requests from hardware
// state held in memory, seeded from a JSON state file and changed by what is set.
// Usage: ActiveXService.exe <port> [state file]   (the default state file is state.json beside it)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using SyvaNo.OverClock.ActiveX;

namespace ActiveXService
{
    /// <summary>
    /// The hardware state. flags holds every on/off value under "area/key", e.g. "usb/optimize".
    /// </summary>
    [DataContract]
    public class ServiceState
    {
        [DataMember(Name = "version")]
        public string version { get; set; }

        [DataMember(Name = "cpu_usage")]
        public double cpu_usage { get; set; }

        [DataMember(Name = "flags")]
        public Dictionary<string, string> flags { get; set; }

        [DataMember(Name = "drives")]
        public List<Storage_info> drives { get; set; }

        [DataMember(Name = "trigger_state")]
        public Trigger_State trigger_state { get; set; }
    }

    public class Service
    {
        /// <summary>The drive type of a USB drive.</summary>
        public const uint USB_DRIVE_TYPE = 7;

        private static readonly DataContractJsonSerializerSettings JsonSettings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };

        public ServiceState State;

        private HttpListener listener;

        public Service(ServiceState state)
        {
            State = state;
        }

        public static ServiceState LoadState(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (ServiceState)new DataContractJsonSerializer(typeof(ServiceState), JsonSettings).ReadObject(stream);
            }
        }

        private static string Json<T>(T t)
        {
            MemoryStream stream = new MemoryStream();
            new DataContractJsonSerializer(typeof(T), JsonSettings).WriteObject(stream, t);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// The reply to a command such as "get optimize" on a path such as "/activex/usb", or null
        /// where there is none (404).
        /// </summary>
        public string Answer(string sPath, string sCommand)
        {
            string[] words = sCommand.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (!sPath.StartsWith("/activex/") || words.Length < 2)
            {
                return null;
            }
            string sArea = sPath.Substring("/activex/".Length);
            string sFlag = sArea + "/" + words[1];
            lock (State)
            {
                if (words[0] == "get" && words.Length == 2)
                {
                    if (sArea == "version" && words[1] == "version") return "version=" + State.version;
                    if (sArea == "cpu" && words[1] == "usage_info") return Json(new CPU_info { cpu_usage = State.cpu_usage });
                    if (sArea == "disk" && words[1] == "storage_info_all") return Json(State.drives);
                    if (sArea == "disk" && words[1] == "storage_info") return Json(State.drives.FindAll(d => d.type != USB_DRIVE_TYPE));
                    if (sArea == "usb" && words[1] == "storage_info") return Json(State.drives.FindAll(d => d.type == USB_DRIVE_TYPE));
                    if (sArea == "debug" && words[1] == "trigger_state") return Json(State.trigger_state);
                    if (State.flags.ContainsKey(sFlag)) return words[1] + "=" + State.flags[sFlag];
                }
                else if (words[0] == "set" && words.Length == 3 && State.flags.ContainsKey(sFlag))
                {
                    State.flags[sFlag] = words[2];
                    return words[1] + "=" + words[2];
                }
            }
            return null;
        }

        /// <summary>Listens on this machine's loopback at the port, on a thread of its own.</summary>
        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string sQuery = context.Request.Url.Query;
                string sAnswer = Answer(context.Request.Url.AbsolutePath, Uri.UnescapeDataString(sQuery.TrimStart('?')));
                byte[] body = Encoding.UTF8.GetBytes(sAnswer ?? "");
                context.Response.StatusCode = (sAnswer == null) ? 404 : 200;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Writes the port where ActiveXObject reads it, flushed so that a program started after
        /// this one finds the service, as the real service's install arranges.
        /// </summary>
        public static void RegisterPort(int port)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\MSI\\ActiveX_Service");
            key.SetValue("PortNumber", port, RegistryValueKind.DWord);
            key.Flush();
            key.Close();
        }

        public static int Main(string[] args)
        {
            Console.WriteLine("ActiveX service stand-in (not the real service): answers from the state it was given.");
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: ActiveXService.exe <port> [state file]");
                return 2;
            }
            int port = int.Parse(args[0]);
            string path = (args.Length > 1) ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "state.json");
            Service service = new Service(LoadState(path));
            service.Start(port);
            RegisterPort(port);
            Console.WriteLine("Listening on http://localhost:{0}/ with the state in {1}", port, path);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
