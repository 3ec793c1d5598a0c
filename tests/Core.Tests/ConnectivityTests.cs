/*
 * Drives the connectivity layer against a simulated machine through MachineConnection. It covers a
 * WiFi Direct connect and release, a connect that ends in failure at the challenge-response step,
 * and a USB plug-in followed by an unplug. Each test attaches its event handlers before acting, so
 * the recorded transitions start from the first one. Host address, serial number and the resolved
 * IConnectionState are checked alongside the connectivity object's own properties, so both views
 * must agree after every step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Synovia.Core.Connectivity;
using Synovia.Core.USB;
using Xunit;

namespace Synovia.Core.Tests
{
    public class ConnectivityTests
    {
        [Fact]
        public async Task ConnectsOverWifiDirectAndReleases()
        {
            using var app = new MachineConnection();
            var device = await app.FindMachineAsync();
            var states = new List<ConnectionState>();
            app.Connectivity.ConnectionStateChanged += (s, e) => states.Add(e.ConnectionState);

            Assert.True(await app.Connectivity.EstablishConnectionAsync(device));

            // Exactly these two transitions, in this order, are expected. A repeated Connected or
            // any extra state event fails the comparison.
            Assert.Equal(new[] { ConnectionState.Connecting, ConnectionState.Connected }, states);
            Assert.Equal(ConnectionState.Connected, app.Connectivity.ConnectionState);
            Assert.Equal(ConnectionType.WifiDirect, app.Connectivity.ConnectionType);
            // After a WiFi Direct connect, the host address published to other services must be
            // the simulated machine's web API address.
            Assert.Equal(app.Machine.WebApi.Address, app.Resolve<IHostAddress>().HostAddress);
            Assert.Equal("1740512", app.Connectivity.SerialNumber);
            Assert.True(app.Resolve<IConnectionState>().IsConnected());
            // A USB event with no accessory attached leaves the WiFi Direct connection up.
            app.Resolve<IUsbOperations>().InvokeUsbStateChanged();
            // The delay gives any USB handling triggered by the event time to run before the
            // connection type is checked again.
            await Task.Delay(3500);
            Assert.Equal(ConnectionType.WifiDirect, app.Connectivity.ConnectionType);
            Assert.True(app.Resolve<IConnectionState>().IsConnected());

            app.Connectivity.ReleaseConnection();
            Assert.Equal(ConnectionState.NotConnected, app.Connectivity.ConnectionState);
            Assert.False(app.Resolve<IConnectionState>().IsConnected());
        }

        [Fact]
        public async Task RefusedChallengeResponseEndsInConnectionFailed()
        {
            using var app = new MachineConnection();
            // The simulated peer is set to accept only the "OtherTool" profile, and the test
            // expects the connect attempt to fail because of it.
            app.Machine.Peer.AcceptedProfile = "OtherTool";
            bool failed = false;
            app.Connectivity.ConnectionFailed += (s, e) => failed = true;

            Assert.False(await app.Connectivity.EstablishConnectionAsync(await app.FindMachineAsync()));

            Assert.True(failed);
            Assert.Equal(ConnectionState.NotConnected, app.Connectivity.ConnectionState);
        }

        [Fact]
        public async Task UsbAttachConnectsAndDetachDisconnects()
        {
            using var app = new MachineConnection();
            var usb = app.Resolve<IUsbOperations>();
            var connected = new TaskCompletionSource<bool>();
            app.Connectivity.ConnectionStateChanged += (s, e) =>
            {
                // TrySetResult is used so that a second Connected event is ignored instead of
                // throwing.
                if (e.ConnectionState == ConnectionState.Connected) connected.TrySetResult(true);
                if (e.ConnectionState == ConnectionState.NotConnected && connected.Task.IsCompleted) connected.TrySetResult(false);
            };

            app.Machine.Usb.PlugIn();
            usb.InvokeUsbStateChanged();
            // WaitAsync throws TimeoutException after 30 seconds if no Connected event arrives, so
            // the test fails instead of hanging.
            await connected.Task.WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(ConnectionType.Usb, app.Connectivity.ConnectionType);
            Assert.Equal("1740512", app.Connectivity.SerialNumber);
            // The device list filled over USB must include the wire feeder together with its
            // reported application version.
            Assert.Contains(usb.DeviceList, d => d.DeviceType == DeviceInfo.HemiDeviceType.WireFeeder && d.ApplicationSwVersion == "1.9.0");

            app.Machine.Usb.Unplug();
            // Disconnection is polled up to 100 times, 100 ms apart, which allows about 10 seconds
            // before the assertions run.
            for (int i = 0; i < 100 && app.Connectivity.ConnectionState != ConnectionState.NotConnected; i++)
            {
                await Task.Delay(100);
            }
            Assert.Equal(ConnectionState.NotConnected, app.Connectivity.ConnectionState);
            Assert.Equal(UsbState.Disconnected, app.Connectivity.UsbState);
        }
    }
}
