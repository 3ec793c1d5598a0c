// The welding-system stand-in run on its own: serves its web API until stopped.
using System;
using System.Threading;

namespace Machine
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var machine = new MachineStandIn(args.Length > 0 ? args[0] : null))
            {
                Console.WriteLine($"Machine {machine.State.SerialNumber} ({machine.State.Machine}) serves its web API at {machine.WebApi.Address}");
                Console.WriteLine("Press Ctrl+C to stop.");
                var stopped = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                stopped.Wait();
            }
        }
    }
}
