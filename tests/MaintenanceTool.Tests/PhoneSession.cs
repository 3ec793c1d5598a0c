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
        /// The number the screen gives the line that holds the text.
        /// </summary>
        public string NumberOf(string text)
        {
            foreach (var line in Show().Split('\n'))
            {
                int at = line.IndexOf(text, StringComparison.Ordinal);
                int open = line.LastIndexOf('[', at < 0 ? 0 : at);
                if (at >= 0 && open >= 0)
                {
                    return line.Substring(open + 1, line.IndexOf(']', open) - open - 1);
                }
            }
            throw new InvalidOperationException($"'{text}' is not on the screen:\n{Show()}");
        }

        public void Dispose()
        {
            Phone.Dispose();
        }
    }
}
