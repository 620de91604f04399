/*
 * Reads the local service's port from the PortNumber registry value, builds the CPU, USB, disk,
 * boost, static boost, system and debug objects on that port, and switches them on or off together
 * from the support level that XVersion reports. When the stored port is out of range, no version
 * check or registry watcher is set up and support is Not_Find, so every object starts with bSpport
 * false. Otherwise a WMI watcher listens for changes to PortNumber. Each change re-reads the
 * value, pushes the new port into every object and XVersion, and re-applies support. Call Release
 * to stop the watcher.
 */
using Microsoft.Win32;
using SyvaNo.OverClock.ActiveX;
using SyvaNo.OverClock.ActiveX.method;
using System;
using System.Diagnostics;
using System.Management;

namespace SyvaNo.OverClock.ActiveX
{
    public class ActiveXObject
    {
        public XCPU CPU;

        public XUSB USB;

        public XDisk DISK;

        public XBoost BOOST;

        public XStaticBoost STATICBOOST;

        public XDebug Debug;

        private XVersion ver;

        public XSystem SYSTEM;

        private ManagementEventWatcher PortNumberWatcher;

        public ActiveXObject()
        {
            // A missing value gives -1, and so does a missing key, for which GetValue returns null.
            int num = Convert.ToInt32(Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\MSI\\ActiveX_Service", "PortNumber", -1) ?? -1);
            // 0 to 65535 is the range of a TCP port, so the -1 given for a missing value fails
            // this test.
            if (num < 0 || num > 65535)
            {
                this.IsSupport = XVersion.SupportType.Not_Find;
            }
            else
            {
                WqlEventQuery wqlEventQuery = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SOFTWARE\\\\MSI\\\\ActiveX_Service' AND ValueName='PortNumber'");
                this.PortNumberWatcher = new ManagementEventWatcher(wqlEventQuery);
                this.PortNumberWatcher.EventArrived += this.PortNumberWatcher_EventArrived;
                this.PortNumberWatcher.Start();
                this.ver = new XVersion(num);
                this.IsSupport = this.ver.bSupport;
            }
            // The objects are built even when the port is invalid, so the public fields are never
            // null. They get the raw value, e.g. -1, and bSpport, set false below in that case,
            // keeps XCPU, XDisk, XBoost and XDebug from sending any request.
            this.CPU = new XCPU(num);
            this.USB = new XUSB(num);
            this.DISK = new XDisk(num);
            this.BOOST = new XBoost(num);
            this.STATICBOOST = new XStaticBoost(num);
            this.SYSTEM = new XSystem(num);
            this.Debug = new XDebug(num);
            // Setting bSpport to false also clears the cached values in XCPU, XDisk, XBoost and
            // XDebug.
            if (this.IsSupport == XVersion.SupportType.Supported)
            {
                this.CPU.bSpport = true;
                this.USB.bSpport = true;
                this.DISK.bSpport = true;
                this.BOOST.bSpport = true;
                this.STATICBOOST.bSpport = true;
                this.SYSTEM.bSpport = true;
                this.Debug.bSpport = true;
            }
            else
            {
                this.CPU.bSpport = false;
                this.USB.bSpport = false;
                this.DISK.bSpport = false;
                this.BOOST.bSpport = false;
                this.STATICBOOST.bSpport = false;
                this.SYSTEM.bSpport = false;
                this.Debug.bSpport = false;
            }
        }

        public XVersion.SupportType IsSupport { get; private set; }

        /// <summary>
        /// Only stops the registry watcher, which is null when the constructor found no valid port.
        /// </summary>
        public void Release()
        {
            if (this.PortNumberWatcher != null)
            {
                this.PortNumberWatcher.Stop();
                this.PortNumberWatcher.Dispose();
            }
        }

        /// <summary>
        /// This handler is only subscribed when the constructor found a valid port, which is also
        /// when ver was created, so ver is set whenever this runs.
        /// </summary>
        private void PortNumberWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            int num = Convert.ToInt32(Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\MSI\\ActiveX_Service", "PortNumber", -1) ?? -1);
            // A new value outside 0 to 65535, or equal to 8080, is ignored, and every port and
            // IsSupport keep their previous values. bSpport is still re-applied below from the old
            // IsSupport. For example, a change to 70000 leaves every object on its old port.
            if (num >= 0 && num <= 65535 && num != 8080)
            {
                this.CPU.iPortNumber = num;
                this.USB.iPortNumber = num;
                this.DISK.iPortNumber = num;
                this.BOOST.iPortNumber = num;
                this.STATICBOOST.iPortNumber = num;
                this.SYSTEM.iPortNumber = num;
                this.Debug.iPortNumber = num;
                this.ver.iPortNumber = num;
                this.IsSupport = this.ver.bSupport;
            }
            if (this.IsSupport == XVersion.SupportType.Supported)
            {
                this.CPU.bSpport = true;
                this.USB.bSpport = true;
                this.DISK.bSpport = true;
                this.BOOST.bSpport = true;
                this.STATICBOOST.bSpport = true;
                this.SYSTEM.bSpport = true;
                this.Debug.bSpport = true;
                return;
            }
            this.CPU.bSpport = false;
            this.USB.bSpport = false;
            this.DISK.bSpport = false;
            this.BOOST.bSpport = false;
            this.STATICBOOST.bSpport = false;
            this.SYSTEM.bSpport = false;
            this.Debug.bSpport = false;
        }
    }
}
