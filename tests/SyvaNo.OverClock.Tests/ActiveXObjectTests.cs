/*
 * Checks how ActiveXObject builds its seven clients on the port where a StandIn service is
 * registered, and how the service's version decides IsSupport and each client's bSpport. It also
 * checks how a later port registration is followed. WithService builds the object only after its
 * StandIn exists and always releases it first. Port changes are seen in the background, so those
 * tests poll with WaitFor or wait a fixed time.
 */
using System;
using System.Threading;
using ActiveXService;
using SyvaNo.OverClock.ActiveX;
using SyvaNo.OverClock.ActiveX.method;
using Xunit;

namespace SyvaNo.OverClock.Tests
{
    public class ActiveXObjectTests
    {
        /// <summary>Runs the test with the stand-in registered and an ActiveXObject built on it.</summary>
        internal static void WithService(Action<StandIn, ActiveXObject> test, string version = "1.0.0")
        {
            // The StandIn is created first so that the object built inside it finds the service
            // when it is constructed.
            using (StandIn standIn = new StandIn(version))
            {
                ActiveXObject activeX = new ActiveXObject();
                try
                {
                    test(standIn, activeX);
                }
                finally
                {
                    // Release sits in finally inside the using block, so even a failed assertion
                    // ends the object's work before the StandIn is disposed.
                    activeX.Release();
                }
            }
        }

        private static int[] Ports(ActiveXObject a)
        {
            return new[] { a.CPU.iPortNumber, a.USB.iPortNumber, a.DISK.iPortNumber, a.BOOST.iPortNumber, a.STATICBOOST.iPortNumber, a.SYSTEM.iPortNumber, a.Debug.iPortNumber };
        }

        private static bool[] Support(ActiveXObject a)
        {
            return new[] { a.CPU.bSpport, a.USB.bSpport, a.DISK.bSpport, a.BOOST.bSpport, a.STATICBOOST.bSpport, a.SYSTEM.bSpport, a.Debug.bSpport };
        }

        [Fact]
        public void Builds_every_client_on_the_registry_port_with_support_on()
        {
            WithService((standIn, activeX) =>
            {
                Assert.Equal(XVersion.SupportType.Supported, activeX.IsSupport);
                Assert.All(Ports(activeX), port => Assert.Equal(standIn.Port, port));
                Assert.All(Support(activeX), Assert.True);
            });
        }

        /// <summary>
        /// Only the major part counts: "1.7.3" has major 1 and is Supported, a major of 0 gives
        /// LOWER, 2 gives HIGHER, and a non-numeric major such as "one" gives NOT_MEET.
        /// </summary>
        [Theory]
        [InlineData("1.7.3", XVersion.SupportType.Supported)]
        [InlineData("0.9.0", XVersion.SupportType.LOWER)]
        [InlineData("2.0.0", XVersion.SupportType.HIGHER)]
        [InlineData("one.0", XVersion.SupportType.NOT_MEET)]
        public void IsSupport_compares_the_service_major_version_with_1(string version, XVersion.SupportType expected)
        {
            WithService((standIn, activeX) =>
            {
                Assert.Equal(expected, activeX.IsSupport);
                // Every client's bSpport is on exactly when IsSupport is Supported, so LOWER,
                // HIGHER and NOT_MEET all switch every client off.
                Assert.All(Support(activeX), on => Assert.Equal(expected == XVersion.SupportType.Supported, on));
            }, version);
        }

        [Fact]
        public void XVersion_gives_NOT_MEET_where_no_service_listens()
        {
            Assert.Equal(XVersion.SupportType.NOT_MEET, new XVersion(StandIn.FreePort()).bSupport);
        }

        [Fact]
        public void A_port_out_of_range_gives_Not_Find_and_every_client_off()
        {
            using (new StandIn())
            {
                // 70000 lies above 65535, the highest TCP port; the object then reports Not_Find
                // rather than NOT_MEET and turns every client off.
                Service.RegisterPort(70000);
                ActiveXObject activeX = new ActiveXObject();
                Assert.Equal(XVersion.SupportType.Not_Find, activeX.IsSupport);
                Assert.All(Support(activeX), Assert.False);
                activeX.Release();
            }
        }

        [Fact]
        public void With_support_off_clients_send_nothing_and_getters_and_setters_give_false()
        {
            WithService((standIn, activeX) =>
            {
                // Every flag is set to "1" on the service first, so the false results below can
                // only come from the clients declining to ask while version 2.0.0 has support off.
                foreach (string flag in new[] { "cpu/optimize", "disk/optimize", "usb/optimize", "system/monitor", "option/boost", "option/sys_pwr" })
                {
                    standIn[flag] = "1";
                }
                Assert.False(activeX.CPU.Optimize || activeX.DISK.Optimize || activeX.USB.Optimize || activeX.SYSTEM.Monitor || activeX.BOOST.Boost || activeX.BOOST.SysPwr);
                Assert.False(activeX.CPU.SetOptimize(false) || activeX.DISK.SetOptimize(false) || activeX.USB.SetOptimize(false) || activeX.SYSTEM.SetMonitor(false) || activeX.BOOST.SetBoost(false) || activeX.BOOST.SetSysPwr(false));
                // The flag still reads "1", showing that SetOptimize(false) sent nothing to the
                // service.
                Assert.Equal("1", standIn["usb/optimize"]);
                activeX.USB.Update(XUSB.UpdateType.UPDATE_TYPE_STORAGE);
                activeX.Debug.Update(XDebug.UpdateType.Option);
                Assert.Empty(activeX.USB.Storages);
                // With support off, TiggerStates keeps sys_pwr at "0" even after Update.
                Assert.Equal("0", activeX.Debug.TiggerStates.sys_pwr);
            }, "2.0.0");
        }

        [Fact]
        public void A_port_change_moves_every_client_and_checks_support_again()
        {
            WithService((standIn, activeX) =>
            {
                standIn["usb/optimize"] = "1";
                Assert.True(activeX.USB.Optimize);
                activeX.USB.Update(XUSB.UpdateType.UPDATE_TYPE_STORAGE);
                activeX.DISK.Update(XDisk.UpdateType.StorageAll);
                activeX.CPU.Update(XCPU.UpdateType.CpuUsage);
                activeX.Debug.Update(XDebug.UpdateType.Option);
                Assert.NotEmpty(activeX.USB.Storages);

                using (StandIn newer = new StandIn("2.0.0", false))
                {
                    // Registering another port moves every client there in the background, so
                    // WaitFor polls until Debug.bSpport drops.
                    Service.RegisterPort(newer.Port);
                    Assert.True(StandIn.WaitFor(() => !activeX.Debug.bSpport));
                    Assert.Equal(XVersion.SupportType.HIGHER, activeX.IsSupport);
                    Assert.All(Ports(activeX), port => Assert.Equal(newer.Port, port));
                    Assert.All(Support(activeX), Assert.False);
                    // Turning support off clears what each client had cached.
                    Assert.False(activeX.USB.Optimize);
                    Assert.Empty(activeX.USB.Storages);
                    Assert.Empty(activeX.DISK.Storages);
                    Assert.Equal(0.0, activeX.CPU.CpuInfos.cpu_usage);
                    Assert.Equal(0u, activeX.Debug.TiggerStates.cpu_bclk);

                    Service.RegisterPort(standIn.Port);
                    Assert.True(StandIn.WaitFor(() => activeX.Debug.bSpport));
                    Assert.Equal(XVersion.SupportType.Supported, activeX.IsSupport);
                    Assert.All(Support(activeX), Assert.True);
                }
            });
        }

        [Fact]
        public void A_change_to_8080_or_out_of_range_is_ignored_and_Release_ends_the_watch()
        {
            WithService((standIn, activeX) =>
            {
                // 8080 is refused even though it is a valid port, and 65536 and -1 lie outside 0
                // to 65535; none of them may move a client or change IsSupport.
                foreach (int port in new[] { 8080, 65536, -1 })
                {
                    Service.RegisterPort(port);
                    // An ignored change raises nothing to wait on, so a fixed 600 ms pause gives
                    // the watch time to act before the ports are checked.
                    Thread.Sleep(600);
                    Assert.All(Ports(activeX), p => Assert.Equal(standIn.Port, p));
                    Assert.Equal(XVersion.SupportType.Supported, activeX.IsSupport);
                }

                // After Release a new valid port must leave every client in place; WithService
                // then calls Release a second time in its finally block.
                activeX.Release();
                Service.RegisterPort(StandIn.FreePort());
                Thread.Sleep(600);
                Assert.All(Ports(activeX), p => Assert.Equal(standIn.Port, p));
            });
        }
    }
}
