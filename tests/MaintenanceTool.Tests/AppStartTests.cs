/*
 * Drives sign-in, role-dependent menus, guest mode and connecting through a PhoneSession, which
 * takes text commands and returns the screen text they are checked against. Controls are addressed
 * by the number NumberOf finds for their label, and WaitFor is awaited before reading any page
 * that appears asynchronously.
 */
using System.Threading.Tasks;
using Xunit;

namespace Synovia.MaintenanceTool.Tests
{
    /// <summary>
    /// The start and the sign-in jobs, run from the phone host's screen.
    /// </summary>
    public class AppStartTests
    {
        /// <summary>
        /// Fills both fields and taps the button in one Do call, with each command addressing its
        /// control by the number NumberOf finds for the label. Callers ignore the returned text and
        /// wait for the next page instead.
        /// </summary>
        private static string SignIn(PhoneSession phone, string user, string password)
        {
            return phone.Do($"type {phone.NumberOf("E-mail:")} {user}", $"type {phone.NumberOf("Password:")} {password}",
                $"tap {phone.NumberOf("<Sign in>")}");
        }

        [Fact]
        public async Task SignInAsUserThenLogOutFromTheMenu()
        {
            using var phone = new PhoneSession();
            Assert.Contains("Sign in with your account.", phone.Show());

            SignIn(phone, "user@example.com", "user-pass");
            string main = await phone.WaitFor("<CONNECT>");

            Assert.Contains("<Data store>", main);
            // A plain user's menu lacks TOOLS, while the admin test below expects it there.
            Assert.DoesNotContain("TOOLS", phone.Do("menu"));
            phone.Do($"tap {phone.NumberOf("LOG OUT")}");
            Assert.Contains("Sign in with your account.", await phone.WaitFor("Sign in with your account."));
        }

        [Fact]
        public async Task AdminSeesToolsAndGuestHasNoDataStore()
        {
            using var phone = new PhoneSession();
            SignIn(phone, "admin@example.com", "admin-pass");
            await phone.WaitFor("<CONNECT>");
            Assert.Contains("TOOLS", phone.Do("menu"));
            phone.Do($"tap {phone.NumberOf("LOG OUT")}");
            await phone.WaitFor("Guest mode");

            // Guest mode is entered without credentials, and its main page keeps firmware updates
            // but drops the data store.
            string guest = phone.Do($"tap {phone.NumberOf("<Guest mode>")}");
            guest = await phone.WaitFor("<CONNECT>");
            Assert.DoesNotContain("<Data store>", guest);
            Assert.Contains("<Firmware updates", guest);
        }

        [Fact]
        public async Task WrongPasswordNoRoleAndEmptyFieldAreRefused()
        {
            using var phone = new PhoneSession();
            SignIn(phone, "user@example.com", "wrong");
            Assert.Contains("Wrong e-mail or password.", await phone.WaitFor("Wrong e-mail"));

            // Correct credentials for an account without a suitable role give a refusal message
            // separate from the wrong-password one.
            SignIn(phone, "norole@example.com", "norole-pass");
            Assert.Contains("required access rights", await phone.WaitFor("required access rights"));

            // Typing nothing into the e-mail field empties it, which must leave the sign-in button
            // disabled.
            phone.Do($"type {phone.NumberOf("E-mail:")} ");
            Assert.Contains("<Sign in> (disabled)", phone.Show());
        }

        [Fact]
        public async Task ConnectOverWifiDirectAndUsb()
        {
            using var phone = new PhoneSession();
            SignIn(phone, "user@example.com", "user-pass");
            await phone.WaitFor("<CONNECT>");
            phone.Do($"tap {phone.NumberOf("<CONNECT>")}");
            // The device appears in the list after the search, and tapping it connects over Wi-Fi
            // Direct.
            await phone.WaitFor("<1740512>");
            phone.Do($"tap {phone.NumberOf("<1740512>")}");
            string main = await phone.WaitFor("<DISCONNECT>");
            Assert.Contains("1740512", main);
            string devices = phone.Do($"tap {phone.NumberOf("<Firmware updates")}");
            devices = await phone.WaitFor("X8 Wire Feeder");
            Assert.Contains("X8 Power Source 500 | S/N | PS-10021 | SW | 1.12.0", devices);

            phone.Do("back");
            await phone.WaitFor("<DISCONNECT>");
            phone.Do($"tap {phone.NumberOf("<DISCONNECT>")}");
            Assert.Contains("<CONNECT>", await phone.WaitFor("<CONNECT>"));

            // Plugging USB in connects without the CONNECT step. On this connection the licences
            // entry shows zero and is disabled, and unplugging returns to CONNECT.
            phone.Do("usb in");
            string usb = await phone.WaitFor("<DISCONNECT>");
            Assert.Contains("1740512", usb);
            Assert.Contains("<Licences (0)> (disabled)", usb);
            phone.Do("usb out");
            Assert.Contains("<CONNECT>", await phone.WaitFor("<CONNECT>"));
        }
    }
}
