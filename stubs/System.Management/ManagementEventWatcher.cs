// Stand-in for WMI's System.Management on an OS without WMI (Mono on Linux), not the real
// library: only the registry value watch that ActiveXObject makes, under the same names. Mono
// loads it in place of its own System.Management when it lies beside the program.
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace System.Management
{
    /// <summary>An event query: its text only.</summary>
    public class EventQuery
    {
        public string QueryString { get; protected set; }
    }

    /// <summary>A WQL event query, e.g. a RegistryValueChangeEvent with Hive, KeyPath and ValueName.</summary>
    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Watches the registry value that the query names by reading it five times a second, and
    /// raises EventArrived each time it changes, from a thread of its own as WMI does.
    /// </summary>
    public class ManagementEventWatcher : Component
    {
        private const int iPollMilliseconds = 200;
        private readonly string sKeyName;
        private readonly string sValueName;
        private Timer timer;
        private object lastValue;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(EventQuery query)
        {
            // WQL string literals escape a backslash as "\\".
            string sHive = "", sKeyPath = "";
            foreach (Match m in Regex.Matches(query.QueryString, @"(\w+)\s*=\s*'((?:[^'\\]|\\.)*)'"))
            {
                string sValue = Regex.Replace(m.Groups[2].Value, @"\\(.)", "$1");
                if (m.Groups[1].Value == "Hive") sHive = sValue;
                else if (m.Groups[1].Value == "KeyPath") sKeyPath = sValue;
                else if (m.Groups[1].Value == "ValueName") sValueName = sValue;
            }
            sKeyName = sHive + "\\" + sKeyPath;
        }

        public void Start()
        {
            lock (this)
            {
                lastValue = Registry.GetValue(sKeyName, sValueName, null);
                timer = new Timer(Poll, null, iPollMilliseconds, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (timer != null) timer.Dispose();
                timer = null;
            }
        }

        private void Poll(object state)
        {
            object value = Registry.GetValue(sKeyName, sValueName, null);
            if (!Equals(value, lastValue))
            {
                lastValue = value;
                EventArrivedEventHandler handler = EventArrived;
                if (handler != null) handler(this, new EventArrivedEventArgs());
            }
            lock (this)
            {
                // One read at a time: the next is armed only after this one and its handler end.
                if (timer != null) timer.Change(iPollMilliseconds, Timeout.Infinite);
            }
        }
    }
}
