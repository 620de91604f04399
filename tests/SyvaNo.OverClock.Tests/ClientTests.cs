/*
 * Checks each client on its own against a StandIn service reached through WithService. Setters
 * must write "1" or "0" under the flag's own key, and getters must follow values changed directly
 * on the service. Update must fill drive, CPU and trigger data from the service's state, and a
 * failed or unreadable reply must leave a drive list empty. The last test uses a fresh XSystem on
 * the current user's Run key, with no service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using SyvaNo.OverClock.ActiveX;
using SyvaNo.OverClock.ActiveX.method;
using Xunit;

namespace SyvaNo.OverClock.Tests
{
    public class ClientTests
    {
        [Fact]
        public void XCPU_sets_and_reads_optimize_and_reads_cpu_usage()
        {
            ActiveXObjectTests.WithService((standIn, activeX) =>
            {
                Assert.True(activeX.CPU.SetOptimize(true));
                Assert.Equal("1", standIn["cpu/optimize"]);
                // Changing the value on the service side and then reading false shows that
                // Optimize asks the service on every read instead of keeping what was set.
                standIn["cpu/optimize"] = "0";
                Assert.False(activeX.CPU.Optimize);
                standIn.Service.State.cpu_usage = 87.5;
                activeX.CPU.Update(XCPU.UpdateType.CpuUsage);
                Assert.Equal(87.5, activeX.CPU.CpuInfos.cpu_usage);
            });
        }

        [Fact]
        public void XDisk_sets_and_reads_optimize_and_lists_all_drives_or_all_but_USB()
        {
            ActiveXObjectTests.WithService((standIn, activeX) =>
            {
                Assert.True(activeX.DISK.SetOptimize(true));
                Assert.Equal("1", standIn["disk/optimize"]);
                // Turning disk optimisation on must leave the USB flag alone.
                Assert.Equal("0", standIn["usb/optimize"]);
                Assert.True(activeX.DISK.Optimize);
                activeX.DISK.Update(XDisk.UpdateType.StorageAll);
                // StorageAll keeps the service's drive order, and StorageWithoutUSB drops only the
                // USB drive, leaving the other two in order.
                Assert.Equal(new[] { "System SSD", "Data HDD", "USB Stick" }, activeX.DISK.Storages.Select(d => d.name));
                activeX.DISK.Update(XDisk.UpdateType.StorageWithoutUSB);
                Assert.Equal(new[] { "System SSD", "Data HDD" }, activeX.DISK.Storages.Select(d => d.name));
            });
        }

        [Fact]
        public void XUSB_sets_and_reads_speed_up_and_lists_the_USB_drives_with_their_speeds()
        {
            ActiveXObjectTests.WithService((standIn, activeX) =>
            {
                Assert.True(activeX.USB.SetOptimize(true));
                Assert.Equal("1", standIn["usb/optimize"]);
                Assert.True(activeX.USB.Optimize);
                Assert.True(activeX.USB.SetOptimize(false));
                Assert.False(activeX.USB.Optimize);
                activeX.USB.Update(XUSB.UpdateType.UPDATE_TYPE_STORAGE);
                // Only the one USB drive is listed, and its read and write speeds come through as
                // the exact 64-bit values the service holds.
                Storage_info usb = Assert.Single(activeX.USB.Storages);
                Assert.Equal("USB Stick", usb.name);
                Assert.Equal(2500000UL, usb.read);
                Assert.Equal(999UL, usb.write);
            });
        }

        [Fact]
        public void Drive_lists_are_left_empty_after_a_failed_request_or_an_unreadable_reply()
        {
            ActiveXObjectTests.WithService((standIn, activeX) =>
            {
                activeX.USB.Update(XUSB.UpdateType.UPDATE_TYPE_STORAGE);
                activeX.DISK.Update(XDisk.UpdateType.StorageAll);
                Assert.NotEmpty(activeX.USB.Storages);

                // The client decodes entities before parsing, so this name breaks the JSON. (Mono,
                // unlike .NET Framework, raises SerializationException for only some broken JSON.)
                standIn.Service.State.drives[2].name = "USB &quot;]";
                activeX.USB.Update(XUSB.UpdateType.UPDATE_TYPE_STORAGE);
                activeX.DISK.Update(XDisk.UpdateType.StorageWithoutUSB);
                // Decoding turns the name into a quote followed by "]", which ends the string and
                // the array early, so the USB reply can't be parsed; the StorageWithoutUSB reply
                // leaves that drive out and still parses.
                Assert.Empty(activeX.USB.Storages);
                Assert.NotEmpty(activeX.DISK.Storages);

                // Once the service is stopped both requests fail, and the disk list, which held
                // two drives just before, must be emptied rather than kept.
                standIn.Service.Stop();
                activeX.DISK.Update(XDisk.UpdateType.StorageAll);
                activeX.USB.Update(XUSB.UpdateType.UPDATE_TYPE_STORAGE);
                Assert.Empty(activeX.DISK.Storages);
                Assert.Empty(activeX.USB.Storages);
            });
        }

        [Fact]
        public void XBoost_sets_and_reads_each_of_the_six_flags_on_its_own()
        {
            ActiveXObjectTests.WithService((standIn, activeX) =>
            {
                XBoost boost = activeX.BOOST;
                Dictionary<string, Func<bool, bool>> setters = new Dictionary<string, Func<bool, bool>>
                {
                    { "boost", boost.SetBoost }, { "cpu_bclk", boost.SetCpuBclk }, { "cpu_ratio", boost.SetCpuRatio },
                    { "cpu_idle", boost.SetCpuIdle }, { "cpu_perf_boost", boost.SetCpuPerfBoost }, { "sys_pwr", boost.SetSysPwr },
                };
                Dictionary<string, Func<bool>> getters = new Dictionary<string, Func<bool>>
                {
                    { "boost", () => boost.Boost }, { "cpu_bclk", () => boost.CpuBclk }, { "cpu_ratio", () => boost.CpuRatio },
                    { "cpu_idle", () => boost.CpuIdle }, { "cpu_perf_boost", () => boost.CpuPerfBoost }, { "sys_pwr", () => boost.SysPwr },
                };
                // For each flag in turn: set it, check that it alone reads true while the other
                // five read false, then clear it so the next pass starts with all six off.
                foreach (string key in setters.Keys)
                {
                    Assert.True(setters[key](true));
                    Assert.Equal("1", standIn["option/" + key]);
                    foreach (string other in getters.Keys)
                    {
                        Assert.Equal(other == key, getters[other]());
                    }
                    Assert.True(setters[key](false));
                    Assert.Equal("0", standIn["option/" + key]);
                }

                // "cpu_perf_boost=1" holds "boost=": each reply still sets only its own flag.
                standIn["option/cpu_perf_boost"] = "1";
                // The loop left every flag at "0", so only cpu_perf_boost is on here.
                Assert.True(boost.CpuPerfBoost);
                Assert.False(boost.Boost);
            });
        }

        [Fact]
        public void XDebug_reads_the_trigger_states()
        {
            ActiveXObjectTests.WithService((standIn, activeX) =>
            {
                standIn.Service.State.trigger_state.cpu_ratio = 3;
                standIn.Service.State.trigger_state.sys_pwr = "dc";
                activeX.Debug.Update(XDebug.UpdateType.Option);
                Trigger_State states = activeX.Debug.TiggerStates;
                // Only cpu_ratio was changed to 3; the 1, 2 and 0 are what the StandIn already
                // holds for the other three.
                Assert.Equal(new uint[] { 1, 3, 2, 0 }, new[] { states.cpu_bclk, states.cpu_ratio, states.cpu_idle, states.cpu_perf_boost });
                // sys_pwr is a string, so text such as "dc" comes through as the service gives it.
                Assert.Equal("dc", states.sys_pwr);
            });
        }

        [Fact]
        public void XSystem_sets_and_reads_monitor()
        {
            ActiveXObjectTests.WithService((standIn, activeX) =>
            {
                Assert.True(activeX.SYSTEM.SetMonitor(true));
                Assert.Equal("1", standIn["system/monitor"]);
                Assert.True(activeX.SYSTEM.Monitor);
                standIn["system/monitor"] = "0";
                Assert.False(activeX.SYSTEM.Monitor);
            });
        }

        [Fact]
        public void XSystem_adds_reads_and_removes_the_startup_entry()
        {
            // A name of its own keeps the test away from any other program's startup entry.
            const string name = "SyvaNo.OverClock.Tests";
            XSystem system = new XSystem();
            Assert.False(system.GetRunWhenWindowsStart(name));
            // The path holds spaces, so the stored command line must quote it and put the argument
            // after a space, as checked below.
            system.AddRunWhenWindowsStart(name, "C:\\Program Files\\USB Speed Up\\USB_Speed_Up.exe", "/mini");
            try
            {
                Assert.True(system.GetRunWhenWindowsStart(name));
                Assert.Equal("\"C:\\Program Files\\USB Speed Up\\USB_Speed_Up.exe\" /mini",
                    Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run", name, null));
            }
            finally
            {
                // Removing in finally keeps a failed assertion from leaving the entry in the
                // user's startup list.
                system.RemoveRunWhenWindowsStart(name);
            }
            Assert.False(system.GetRunWhenWindowsStart(name));
            // A second removal of an entry that is already gone must not throw.
            system.RemoveRunWhenWindowsStart(name);
        }
    }
}
