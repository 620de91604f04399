/*
 * Runs one pass over the library from the command line. It switches USB speed-up on when the first
 * argument is exactly "on" and off otherwise. It then refreshes and prints USB drive speeds, CPU
 * usage, every drive, the boost flags, the debug trigger states and the monitor flag, and ends
 * with Release and exit code 0.
 */
using System;
using SyvaNo.OverClock.ActiveX;

namespace ActiveXExample
{
    /// <summary>
    /// Uses the library as USB Speed Up does: ActiveXExample.exe on|off switches USB speed-up,
    /// then prints what the service reports.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ActiveXObject activeX = new ActiveXObject();
            Console.WriteLine("IsSupport: {0}", activeX.IsSupport);

            // The length check keeps a run with no arguments from throwing; in that case, as with
            // "off" or any other word, the setter gets false.
            activeX.USB.SetOptimize(args.Length > 0 && args[0] == "on");
            Console.WriteLine("USB speed-up: {0}", activeX.USB.Optimize);

            // Each list or reading below is printed only after the Update call that refreshes it
            // with the matching update type.
            activeX.USB.Update(SyvaNo.OverClock.ActiveX.method.XUSB.UpdateType.UPDATE_TYPE_STORAGE);
            foreach (Storage_info usb in activeX.USB.Storages)
            {
                Console.WriteLine("USB drive: {0}, read {1} B/s, write {2} B/s", usb.name, usb.read, usb.write);
            }

            activeX.CPU.Update(SyvaNo.OverClock.ActiveX.method.XCPU.UpdateType.CpuUsage);
            Console.WriteLine("CPU usage: {0}", activeX.CPU.CpuInfos.cpu_usage);

            activeX.DISK.Update(SyvaNo.OverClock.ActiveX.method.XDisk.UpdateType.StorageAll);
            foreach (Storage_info disk in activeX.DISK.Storages)
            {
                Console.WriteLine("Drive: {0}, type {1}", disk.name, disk.type);
            }

            Console.WriteLine("Boost: {0}, CpuBclk: {1}, CpuRatio: {2}, CpuIdle: {3}, CpuPerfBoost: {4}, SysPwr: {5}",
                activeX.BOOST.Boost, activeX.BOOST.CpuBclk, activeX.BOOST.CpuRatio, activeX.BOOST.CpuIdle, activeX.BOOST.CpuPerfBoost, activeX.BOOST.SysPwr);

            activeX.Debug.Update(SyvaNo.OverClock.ActiveX.method.XDebug.UpdateType.Option);
            Trigger_State triggers = activeX.Debug.TiggerStates;
            Console.WriteLine("Triggers: cpu_bclk {0}, cpu_ratio {1}, cpu_idle {2}, cpu_perf_boost {3}, sys_pwr {4}",
                triggers.cpu_bclk, triggers.cpu_ratio, triggers.cpu_idle, triggers.cpu_perf_boost, triggers.sys_pwr);

            Console.WriteLine("Monitor: {0}", activeX.SYSTEM.Monitor);

            // Release runs once all reads are done; the exit code stays 0 whatever the service
            // reported.
            activeX.Release();
            return 0;
        }
    }
}
