using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PhoneHost;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Tests
{
    /// <summary>
    /// Test helper: the phone host on a fresh data folder, used as a user would: commands typed on
    /// its screen.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        public PhoneSession()
        {
            Phone = new Phone(Path.Combine(Path.GetTempPath(), "phone-tests", Guid.NewGuid().ToString()));
            Screen = new Screen(Phone);
        }

        public Phone Phone { get; }

        public Screen Screen { get; }

        public T Resolve<T>() => Phone.Resolve<T>();

        /// <summary>
        /// Runs the commands one by one, each on the screen as it then is.
        /// </summary>
        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                Show();
                string problem = Screen.Execute(command);
                if (problem != null)
                {
                    throw new InvalidOperationException($"'{command}': {problem}");
                }
            }
            return Show();
        }

        public string Show()
        {
            Thread.Sleep(100);
            Forms.WaitForMainThread();
            return Screen.Render();
        }

        /// <summary>
        /// The screen once it shows the text, or the last screen after the timeout.
        /// </summary>
        public async Task<string> WaitFor(string text, int seconds = 20)
        {
            string screen = Show();
            for (int i = 0; i < seconds * 5 && !screen.Contains(text); i++)
            {
                await Task.Delay(200);
                screen = Show();
            }
            return screen;
        }

        /// <summary>
        /// The number the screen gives the thing that shows the text.
        /// </summary>
        public string NumberOf(string text) => Number(text, (line, at) => line.LastIndexOf('[', at));

        /// <summary>
        /// The number of the list row that holds the text.
        /// </summary>
        public int RowOf(string text) => int.Parse(Number(text, (line, at) => line.IndexOf('[')));

        private string Number(string text, Func<string, int, int> bracket)
        {
            foreach (var line in Show().Split('\n'))
            {
                int at = line.IndexOf(text, StringComparison.Ordinal);
                int open = at < 0 ? -1 : bracket(line, at);
                if (open >= 0)
                {
                    return line.Substring(open + 1, line.IndexOf(']', open) - open - 1);
                }
            }
            throw new InvalidOperationException($"'{text}' is not on the screen:\n{Show()}");
        }

        public string Tap(string text)
        {
            return Do($"tap {NumberOf(text)}");
        }

        public async Task<string> SignIn(string user, string password)
        {
            Do($"type {NumberOf("E-mail:")} {user}", $"type {NumberOf("Password:")} {password}");
            Tap("<Sign in>");
            return await WaitFor("<Firmware updates");
        }

        /// <summary>
        /// Connects to the machine over WiFi Direct from the main page.
        /// </summary>
        public async Task<string> Connect()
        {
            Tap("<CONNECT>");
            await WaitFor("<1740512>");
            Tap("<1740512>");
            return await WaitFor("<DISCONNECT>");
        }

        /// <summary>
        /// Downloads the data store's order from the store page and returns to the main page.
        /// </summary>
        public async Task DownloadOrder(string orderLink)
        {
            Tap("<Data store>");
            await WaitFor(orderLink);
            Tap(orderLink);
            await WaitFor("DOWNLOAD FINISHED");
            Tap("<BACK TO MAIN PAGE>");
            await WaitFor("<Firmware updates");
        }

        /// <summary>
        /// Opens the firmware update from the main page's list button.
        /// </summary>
        public async Task OpenUpdate(string listButton, string update)
        {
            Tap(listButton);
            await WaitFor(update);
            Do($"tap {RowOf(update)}");
        }

        public void Dispose()
        {
            Phone.Dispose();
        }
    }
}
