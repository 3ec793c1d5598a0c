/*
 * Tests sign-in, token renewal, password recovery and reporting against the local cloud server of
 * MachineConnection. A login signals success by releasing the semaphore it receives, so tests wait
 * on it with a timeout; false means it was never released. The renewal test builds new sign-in
 * clients over the same settings and login utility. It uses them to see what a fresh client does
 * when the server cannot be reached and when it refuses the session.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Synovia.Core.Login;
using Synovia.Core.Reporting;
using Synovia.Core.Storage;
using Xunit;

namespace Synovia.Core.Tests
{
    public class SignInAndReportingTests
    {
        [Fact]
        public async Task GoodLoginReleasesAndGivesRoleWrongPasswordDoesNot()
        {
            using var app = new MachineConnection();
            var auth0 = app.Resolve<IAuth0>();
            var attempt = new SemaphoreSlim(0);

            Assert.True(auth0.IsConnectionAlive());
            // The semaphore starts at zero, so a true result from WaitAsync shows the login
            // released it.
            auth0.Login("admin@example.com", "admin-pass", attempt);

            Assert.True(await attempt.WaitAsync(TimeSpan.FromSeconds(8)));
            Assert.Equal("admin", (string) auth0.GetUserProfile()["serviceRoles"]["mobileMaintenance"]);
            Assert.NotNull(await auth0.GetIdToken());
            var wrong = new SemaphoreSlim(0);
            auth0.Login("admin@example.com", "guess", wrong);
            // With the wrong password, the semaphore is expected to stay unreleased for the full
            // two seconds.
            Assert.False(await wrong.WaitAsync(TimeSpan.FromSeconds(2)));
            auth0.Recover("user@example.com");
            // Recovery reaches the server in the background, so this polls every 50 ms for up to
            // 50 rounds.
            for (int i = 0; i < 50 && !app.Cloud.RecoveryRequests.Any(); i++)
            {
                await Task.Delay(50);
            }
            Assert.Equal("user@example.com", Assert.Single(app.Cloud.RecoveryRequests));
        }

        [Fact]
        public async Task RefusedRenewalEndsTheSession()
        {
            using var app = new MachineConnection();
            var auth0 = app.Resolve<IAuth0>();
            var loginUtility = app.Resolve<ILoginUtility>();
            var attempt = new SemaphoreSlim(0);
            auth0.Login("user@example.com", "user-pass", attempt);
            Assert.True(await attempt.WaitAsync(TimeSpan.FromSeconds(8)));
            // Saved first, so that CheckUsagePrivileges has something to lose later.
            loginUtility.SaveUsagePrivileges();
            bool expired = false;
            auth0.RefreshTokenExpired += (s, e) => expired = true;
            var settings = app.Resolve<ISettingsStorage>();
            // A free port has nothing listening, so renewal cannot reach any server.
            settings.SetValue(SettingsKey.SignInUrl, $"http://127.0.0.1:{LocalHttpServer.FreePort()}/auth");

            var offline = new Auth0(settings, new CryptographyUtility(), app.Resolve<IRecoverPassword>(), loginUtility);
            offline.RefreshTokenExpired += (s, e) => expired = true;
            // An unreachable server must not count as an expired session: the event stays unraised
            // and the privileges remain.
            await offline.GetIdToken();
            Assert.False(expired);
            Assert.True(loginUtility.CheckUsagePrivileges());

            settings.SetValue(SettingsKey.SignInUrl, app.Cloud.SignInUrl);
            app.Cloud.ExpireSessions();
            await Task.Delay(1100);

            var renewed = new Auth0(settings, new CryptographyUtility(), app.Resolve<IRecoverPassword>(), loginUtility);
            renewed.RefreshTokenExpired += (s, e) => expired = true;
            // With the server refusing renewal, the token is null, the event fires and the saved
            // privileges are cleared.
            Assert.Null(await renewed.GetIdToken());

            Assert.True(expired);
            Assert.False(loginUtility.CheckUsagePrivileges());
        }

        [Fact]
        public async Task ReporterSendsShadowAndStoredReportUntilStopped()
        {
            using var app = new MachineConnection();
            var storage = app.Resolve<ICloudReportStorage>();
            // Stored before connecting, so the reporter has a queued report to send besides the
            // live ones.
            storage.SaveCloudReport("OLD-1", "{\"report\":\"stored\"}");
            await app.ConnectAsync();
            var reporter = app.Resolve<IReporter>();

            reporter.StartReporting();
            // Polls every 50 ms for up to 100 rounds, five seconds, until at least three reports
            // have arrived and the stored queue is empty.
            for (int i = 0; i < 100 && (app.Cloud.ReceivedReports.Count < 3 || storage.ReportsAvailable); i++)
            {
                await Task.Delay(50);
            }
            reporter.StopReporting();

            // The first received report is the shadow document that describes the phone app.
            var shadow = JObject.Parse(app.Cloud.ReceivedReports.First());
            Assert.Equal("Android", (string) shadow["state"]["reported"]["os"]);
            Assert.Equal("1.0", (string) shadow["state"]["reported"]["maintenanceToolVersion"]);
            Assert.Contains(app.Cloud.ReceivedReports, r => r.Contains("stored"));
            Assert.Contains(app.Cloud.ReceivedReports, r => r.Contains("FR-2018-0457"));
            Assert.False(storage.ReportsAvailable);
            int sent = app.Cloud.ReceivedReports.Count;
            // Reconnecting after StopReporting must bring no new report within half a second.
            app.Connectivity.ReleaseConnection();
            await app.ConnectAsync();
            await Task.Delay(500);
            Assert.Equal(sent, app.Cloud.ReceivedReports.Count);
        }
    }
}
