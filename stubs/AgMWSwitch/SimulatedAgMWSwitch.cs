// Stand-in for the IVI-COM switch driver and its switch modules, which this machine does not have:
// a simulated instrument that remembers which relays are closed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Agilent.AgMWSwitch.Interop;
using Ivi.Driver.Interop;

namespace Agilent.AgMWSwitch.Simulation
{
    /// <summary>
    /// Created by class id in place of the COM driver. Each bank of the module has at most one
    /// closed channel, as a driver channel name such as "b1ch2".
    /// </summary>
    [Guid("79C13590-0D8B-42E3-B61A-6286520F9588")]
    public class SimulatedAgMWSwitch : Interop.AgMWSwitch, IIviDriverIdentity, IAgMWSwitchRoute
    {
        /// <summary>
        /// Every instance created, in order, for tests and tries to read.
        /// </summary>
        public static readonly List<SimulatedAgMWSwitch> Sessions = new List<SimulatedAgMWSwitch>();

        private readonly SortedDictionary<int, string> mClosedChannels = new SortedDictionary<int, string>();

        public SimulatedAgMWSwitch()
        {
            Sessions.Add(this);
        }

        public string Resource { get; private set; }

        public bool Initialized { get; private set; }

        /// <summary>
        /// The closed channel of each bank, in bank order.
        /// </summary>
        public string[] ClosedChannels => mClosedChannels.Values.ToArray();

        public IIviDriverIdentity Identity => this;

        public IAgMWSwitchRoute Route => this;

        public string InstrumentModel { get; private set; }

        /// <summary>
        /// Only a simulated instrument can be opened: the options must hold Simulate=true, and
        /// Model= names the model.
        /// </summary>
        public void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            if (!Regex.IsMatch(OptionString ?? "", @"Simulate\s*=\s*true", RegexOptions.IgnoreCase))
                throw new InvalidOperationException("No switch module can be reached at " + ResourceName +
                                                    " on this machine; only Simulate=MODEL resources can be opened.");

            Resource = ResourceName;
            InstrumentModel = Regex.Match(OptionString, @"Model\s*=\s*([^,;\s]*)").Groups[1].Value;
            Initialized = true;
            Trace.WriteLine("Simulated " + InstrumentModel + ": initialized for resource " + ResourceName + ".");
        }

        public void Close()
        {
            Initialized = false;
            Trace.WriteLine("Simulated " + InstrumentModel + ": closed.");
        }

        /// <summary>
        /// Closing a channel opens the one closed before it in the same bank.
        /// </summary>
        public void CloseChannel(string Channel)
        {
            var bank = int.Parse(Channel.Substring(1, Channel.IndexOf("ch") - 1));
            mClosedChannels[bank] = Channel;
            Trace.WriteLine("Simulated " + InstrumentModel + ": closed " + Channel + ".");
        }

        public void OpenAll()
        {
            mClosedChannels.Clear();
            Trace.WriteLine("Simulated " + InstrumentModel + ": opened every bank.");
        }
    }
}
