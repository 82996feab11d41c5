// Does the part of the host program, which is not to be had here: loads the switch driver as a
// SwitchTopology, lists its channels, routes each INPUT:OUTPUT pair, then disables and closes it.
using System;
using System.Diagnostics;
using System.Linq;
using Keysight.IINA.mmWave.PathMgmt;

namespace Keysight.IINA.Switch.Example
{
    static class Program
    {
        /// <summary>
        /// Returns 0 once every route given has been connected and the fabric disabled and closed,
        /// and returns 1 on missing arguments or on any exception.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: Example RESOURCES [SYSTEMTYPE] [INPUT:OUTPUT ...]");
                return 1;
            }

            // Trace.WriteLine output then shows on the console between the channel and route
            // lines.
            Trace.Listeners.Add(new ConsoleTraceListener());
            SwitchTopology topology = new SwitchDriver();
            try
            {
                // Without a second argument, the system type passed is an empty string.
                topology.Open(args[0], args.Length > 1 ? args[1] : "");
                foreach (var channel in topology.Channels)
                {
                    Console.WriteLine($"{channel.Name}: {(channel.IsSourceChannel ? "source" : "output")}, " +
                                      $"frequency {channel.Frequency} Hz, bandwidth {channel.Bandwidth} Hz, " +
                                      $"maximum {channel.MaximumSwitchingAmplitude} dBm, impedance {channel.Impedence} ohm, " +
                                      $"settling {channel.SettlingTime} ms");
                }

                foreach (var route in args.Skip(2))
                {
                    // A route with no colon gives a single name, so names[1] throws and the catch
                    // below prints the message and returns 1.
                    var names = route.Split(':');
                    var input = topology[names[0]];
                    var output = topology[names[1]];
                    // The status is printed before and after Connect so the change the connection
                    // made can be seen.
                    Console.WriteLine($"{route}: {topology.Path.CanConnect(input, output)}");
                    topology.Path.Connect(input, output);
                    Console.WriteLine($"{route}: {topology.Path.CanConnect(input, output)} after connecting, " +
                                      $"settling time {topology.Path.SettlingTime(input, output)} ms");
                }

                // Disable runs before Close, while the driver is still open.
                topology.Disable();
                topology.Close();
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
