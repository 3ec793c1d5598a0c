// The phone host: the program a user starts. It plays the Android phone the app runs on, with the
// welding system and the cloud stood in for, and is the phone's screen on the console.
using System;
using System.IO;
using System.Threading;
using Xamarin.Forms;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "maintenance-tool-phone");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFolder = args[++i];
                }
                else if (args[i] == "--fresh")
                {
                    if (Directory.Exists(dataFolder))
                    {
                        Directory.Delete(dataFolder, true);
                    }
                }
                else
                {
                    Console.WriteLine("Usage: PhoneHost [--data folder] [--fresh]");
                    return 2;
                }
            }
            using (var phone = new Phone(dataFolder))
            {
                var screen = new Screen(phone);
                Console.WriteLine($"Phone data in {dataFolder}; machine {phone.Machine.State.SerialNumber} in range; cloud at {phone.Cloud.Address}.");
                Console.WriteLine(Screen.Help);
                while (true)
                {
                    Settle();
                    Console.Write(screen.Render());
                    Console.Write("> ");
                    string command = Console.ReadLine();
                    if (command == null || command.Trim() == "quit")
                    {
                        return 0;
                    }
                    string problem = screen.Execute(command);
                    if (problem != null)
                    {
                        Console.WriteLine(problem);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the app a moment to finish what the last command started.
        /// </summary>
        private static void Settle()
        {
            Thread.Sleep(500);
            Forms.WaitForMainThread();
        }
    }
}
