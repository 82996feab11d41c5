/*
 * Tests SwitchDriver, used as a SwitchTopology, against simulated switch modules by reading which
 * relays each simulated session holds closed. Open clears the shared static Sessions list before
 * making the driver, so afterwards the list holds only that topology's modules, in resource order.
 * Relays turns those sessions into one string, and each test compares it with the expected relay
 * state. Parallel test runs are turned off because every test clears and reads that same static
 * list.
 */
using System;
using System.Linq;
using Agilent.AgMWSwitch.Simulation;
using Keysight.IINA.mmWave;
using Keysight.IINA.mmWave.PathMgmt;
using Xunit;

// Every test reads the relays from the one shared list of simulated sessions.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keysight.IINA.Switch.Tests
{
    public class SwitchDriverTests
    {
        /// <summary>
        /// Three modules joined by semicolons; the tests show it opens only with the
        /// FR1EightPortBypass system type.
        /// </summary>
        private const string BYPASS_FABRIC = "Simulate=M9156C;Simulate=M9157C;Simulate=M9155C";

        /// <summary>
        /// Opens the fabric as the host does, on a fresh list of simulated sessions.
        /// </summary>
        private static SwitchTopology Open(string resource, string systemType = "")
        {
            // Each simulated instance adds itself to Sessions when it is built, so without this
            // clear, Relays and Sessions[0] would also see modules left over from earlier tests.
            SimulatedAgMWSwitch.Sessions.Clear();
            SwitchTopology topology = new SwitchDriver();
            topology.Open(resource, systemType);
            return topology;
        }

        /// <summary>
        /// The closed channels of each module, modules in resource order, e.g. "b1ch1,b2ch2 | b1ch1".
        /// </summary>
        private static string Relays()
        {
            // A module with no closed channel adds an empty string, so two modules with only the
            // first one routed read "b1ch2,b2ch2 | ", and three fully opened modules read " |  |
            // ".
            return string.Join(" | ", SimulatedAgMWSwitch.Sessions.Select(s => string.Join(",", s.ClosedChannels)));
        }

        /// <summary>
        /// Channels keeps sources before outputs, and right after Open each module already holds
        /// default routes. A single M9155C shows COM1 and COM2 with four outputs and relays
        /// b1ch1,b2ch1. In a pair of modules the second can stay fully open. The two-module fabric
        /// gives the same layout with an empty system type and with FR1EightPort.
        /// </summary>
        [Theory]
        [InlineData("Simulate=M9155C", "", "COM1 COM2 > C1-SW1-CH1 C1-SW1-CH2 C1-SW2-CH1 C1-SW2-CH2", "b1ch1,b2ch1")]
        [InlineData("Simulate=M9161D", "", "COM1 COM2 > C1-SW1-CH1 C1-SW1-CH2 C1-SW1-CH3 C1-SW1-CH4 C1-SW2-CH1 C1-SW2-CH2 C1-SW2-CH3 C1-SW2-CH4", "b1ch1,b2ch1")]
        [InlineData("Simulate=M9156C", "", "COM1 COM2 > C1-SW1-CH2 C1-SW1-CH4 C1-SW2-CH2 C1-SW2-CH4", "b1ch1,b2ch1")]
        [InlineData("Simulate=M9155C,Simulate=M9155C", "", "COM1 COM2 > C1-SW1-CH2 C2-SW1-CH1 C2-SW1-CH2 C1-SW2-CH2 C2-SW2-CH1 C2-SW2-CH2", "b1ch2,b2ch2 | ")]
        [InlineData("Simulate=M9156C;Simulate=M9157C", "", "NORMAL > C2-SW1-CH1 C2-SW1-CH2 C2-SW1-CH3 C2-SW1-CH4 C2-SW1-CH5 C2-SW1-CH6 C1-SW2-CH1 C1-SW2-CH2 C1-SW2-CH4", "b1ch1,b2ch2 | b1ch1")]
        [InlineData("Simulate=M9156C;Simulate=M9157C", "FR1EightPort", "NORMAL > C2-SW1-CH1 C2-SW1-CH2 C2-SW1-CH3 C2-SW1-CH4 C2-SW1-CH5 C2-SW1-CH6 C1-SW2-CH1 C1-SW2-CH2 C1-SW2-CH4", "b1ch1,b2ch2 | b1ch1")]
        [InlineData(BYPASS_FABRIC, "FR1EightPortBypass", "NORMAL BYPASS > C2-SW1-CH1 C2-SW1-CH2 C2-SW1-CH3 C2-SW1-CH4 C2-SW1-CH5 C2-SW1-CH6 C1-SW2-CH1 C1-SW2-CH2 C1-SW2-CH4", "b1ch1,b2ch2 | b1ch1 | b1ch1,b2ch1")]
        public void OpenLaysOutTheChannelsAndClosesTheDefaultRoutes(string resource, string systemType, string channels, string relays)
        {
            var topology = Open(resource, systemType);

            var sources = topology.Channels.Where(c => c.IsSourceChannel).Select(c => c.Name);
            var outputs = topology.Channels.Where(c => !c.IsSourceChannel).Select(c => c.Name);
            // The expected string lists source names, then " > ", then output names, each in
            // Channels order.
            Assert.Equal(channels, string.Join(" ", sources) + " > " + string.Join(" ", outputs));
            Assert.Equal(relays, Relays());
        }

        [Fact]
        public void AChannelIsFoundByNameWithItsRatings()
        {
            var channel = Open("Simulate=M9155C")["C1-SW1-CH2"];

            Assert.Equal("C1-SW1-CH2", channel.Name);
            Assert.False(channel.IsSourceChannel);
            // new[] infers double[], so the int literal 33 and the int SettlingTime of 3 are
            // compared as doubles.
            Assert.Equal(new[] { 20e9, double.MaxValue, 33, 50.0, 3 },
                         new[] { channel.Frequency, channel.Bandwidth, channel.MaximumSwitchingAmplitude, channel.Impedence, channel.SettlingTime });
        }

        /// <summary>
        /// Both SetPath with a two-channel array and Connect must give the same relays. On an
        /// M9155C, COM2 to C1-SW2-CH2 moves only bank 2 to b2ch2, and bank 1 keeps its default
        /// b1ch1. BYPASS to C2-SW1-CH3 sets the second module to b1ch3, sets the third to
        /// b1ch2,b2ch2, and leaves the first as it was.
        /// </summary>
        [Theory]
        [InlineData("Simulate=M9155C", "", false, "COM2", "C1-SW2-CH2", "b1ch1,b2ch2")]
        [InlineData("Simulate=M9156C", "", true, "COM1", "C1-SW1-CH4", "b1ch2,b2ch1")]
        [InlineData("Simulate=M9161D", "", false, "COM2", "C1-SW2-CH3", "b1ch1,b2ch3")]
        [InlineData("Simulate=M9155C,Simulate=M9155C", "", true, "COM1", "C2-SW1-CH2", "b1ch1,b2ch2 | b1ch2")]
        [InlineData("Simulate=M9156C;Simulate=M9157C", "", false, "NORMAL", "C1-SW2-CH4", "b1ch2,b2ch2 | ")]
        [InlineData(BYPASS_FABRIC, "FR1EightPortBypass", true, "BYPASS", "C2-SW1-CH3", "b1ch1,b2ch2 | b1ch3 | b1ch2,b2ch2")]
        public void ASourceIsRoutedToAnOutput(string resource, string systemType, bool setPath, string input, string output, string relays)
        {
            var topology = Open(resource, systemType);

            if (setPath)
                topology.Path.SetPath(new[] { topology[input], topology[output] });
            else
                topology.Path.Connect(topology[input], topology[output]);

            Assert.Equal(relays, Relays());
        }

        /// <summary>
        /// made is a route that already stands after Open, reported as Connected or as Equal. other
        /// is a route that can be connected. In the M9156C and M9157C pair, the made route has
        /// settling time 0 and the other has 30.
        /// </summary>
        [Theory]
        [InlineData("Simulate=M9155C", "COM1", "C1-SW1-CH1", "C1-SW1-CH2", SwitchPathStatus.Connected, 1, 1)]
        [InlineData("Simulate=M9156C", "COM1", "C1-SW1-CH2", "C1-SW1-CH4", SwitchPathStatus.Connected, 30, 30)]
        [InlineData("Simulate=M9161D", "COM1", "C1-SW1-CH1", "C1-SW1-CH4", SwitchPathStatus.Connected, 30, 30)]
        [InlineData("Simulate=M9155C,Simulate=M9155C", "COM1", "C1-SW1-CH2", "C2-SW1-CH1", SwitchPathStatus.Equal, 15, 15)]
        [InlineData("Simulate=M9156C;Simulate=M9157C", "NORMAL", "C2-SW1-CH1", "C1-SW2-CH4", SwitchPathStatus.Equal, 0, 30)]
        public void ARouteIsAskedAbout(string resource, string source, string made, string other, SwitchPathStatus madeStatus, int madeSettling, int otherSettling)
        {
            var topology = Open(resource);
            var path = topology.Path;

            Assert.Equal(madeStatus, path.CanConnect(topology[source], topology[made]));
            Assert.Equal(SwitchPathStatus.CanConnect, path.CanConnect(topology[source], topology[other]));
            // GetPath for a made route returns just its two endpoints, source first.
            Assert.Equal(new[] { topology[source], topology[made] }, path.GetPath(topology[source], topology[made]));
            Assert.Equal(madeSettling, path.SettlingTime(topology[source], topology[made]));
            Assert.Equal(otherSettling, path.SettlingTime(topology[source], topology[other]));
            // Right after Open, with no route changed, the path is settled and WaitForSettled(100)
            // returns true.
            Assert.True(path.IsSettled);
            Assert.True(path.WaitForSettled(100));
        }

        /// <summary>
        /// On an M9161D, Disconnect sends only COM1's bank back to its default b1ch1, while COM2
        /// keeps b2ch4. DisconnectAll then sends both banks back to their defaults rather than
        /// opening them.
        /// </summary>
        [Fact]
        public void DisconnectPutsOneSourceBackAndDisconnectAllPutsBackEvery()
        {
            var topology = Open("Simulate=M9161D");
            topology.Path.Connect(topology["COM1"], topology["C1-SW1-CH3"]);
            topology.Path.Connect(topology["COM2"], topology["C1-SW2-CH4"]);

            topology.Path.Disconnect(topology["COM1"], topology["C1-SW1-CH3"]);
            Assert.Equal("b1ch1,b2ch4", Relays());

            topology.Path.DisconnectAll();
            Assert.Equal("b1ch1,b2ch1", Relays());
        }

        /// <summary>
        /// After DisconnectAll, the first module returns to b1ch1,b2ch2 and the second is left
        /// fully open. NORMAL to C2-SW1-CH1, which reports Equal straight after Open, then reports
        /// CanConnect.
        /// </summary>
        [Fact]
        public void DisconnectAllResetsTheMultiplexer()
        {
            var topology = Open("Simulate=M9156C;Simulate=M9157C");
            topology.Path.Connect(topology["NORMAL"], topology["C2-SW1-CH5"]);

            topology.Path.DisconnectAll();

            Assert.Equal("b1ch1,b2ch2 | ", Relays());
            Assert.Equal(SwitchPathStatus.CanConnect, topology.Path.CanConnect(topology["NORMAL"], topology["C2-SW1-CH1"]));
        }

        /// <summary>
        /// Disable leaves no closed channel in any of the three modules.
        /// </summary>
        [Fact]
        public void DisableOpensEveryRelayOfEveryModule()
        {
            var topology = Open(BYPASS_FABRIC, "FR1EightPortBypass");

            topology.Disable();

            Assert.Equal(" |  | ", Relays());
        }

        /// <summary>
        /// Close must end every session, seen as Initialized turning false on each simulated
        /// module.
        /// </summary>
        [Fact]
        public void CloseEndsEverySession()
        {
            var topology = Open(BYPASS_FABRIC, "FR1EightPortBypass");

            topology.Close();

            Assert.DoesNotContain(SimulatedAgMWSwitch.Sessions, s => s.Initialized);
        }

        /// <summary>
        /// Each refusal message must contain the given text: an unknown model, an unsupported pair,
        /// three modules without a system type, the wrong module count or order for
        /// FR1EightPortBypass, and a resource that is not simulated, whose message from the
        /// simulated Initialize carries the resource name.
        /// </summary>
        [Theory]
        [InlineData("Simulate=M9999X", "", "InstrumentModel of M9999X")]
        [InlineData("Simulate=M9155C;Simulate=M9157C", "", "InstrumentModels of M9155C and M9157C")]
        [InlineData("Simulate=M9156C;Simulate=M9155C", "", "InstrumentModels of M9156C and M9155C")]
        [InlineData("Simulate=M9161D;Simulate=M9155C", "", "InstrumentModels of M9161D and M9155C")]
        [InlineData(BYPASS_FABRIC, "", "switch fabric with 3 modules")]
        [InlineData("Simulate=M9156C;Simulate=M9157C", "FR1EightPortBypass", "three switches in the assembly reference, not 2")]
        [InlineData("Simulate=M9157C;Simulate=M9156C;Simulate=M9155C", "FR1EightPortBypass", "M9156C as the first instrument on the resource list, not  M9157C")]
        [InlineData("Simulate=M9156C;Simulate=M9157C;Simulate=M9161D", "FR1EightPortBypass", "M9155C as the third instrument on the resource list, not  M9161D")]
        [InlineData("PXI0::1-0.0::INSTR", "", "PXI0::1-0.0::INSTR")]
        public void AnUnsupportedFabricIsRefused(string resource, string systemType, string message)
        {
            var error = Assert.ThrowsAny<Exception>(() => Open(resource, systemType));

            Assert.Contains(message, error.Message);
        }

        /// <summary>
        /// With every relay opened by hand, none of the three Connect calls may move a relay: a
        /// source to another bank's output, an output to an output, and the route Open already
        /// made. CanConnect still answers Connected for that route with every relay open, so its
        /// answer does not come from the relays.
        /// </summary>
        [Fact]
        public void ARouteThatCannotBeMadeOrIsMadeMovesNoRelay()
        {
            var topology = Open("Simulate=M9155C");
            SimulatedAgMWSwitch.Sessions[0].OpenAll();

            topology.Path.Connect(topology["COM1"], topology["C1-SW2-CH2"]);
            topology.Path.Connect(topology["C1-SW1-CH2"], topology["C1-SW1-CH1"]);
            topology.Path.Connect(topology["COM1"], topology["C1-SW1-CH1"]);

            Assert.Equal("", Relays());
            Assert.Equal(SwitchPathStatus.Connected, topology.Path.CanConnect(topology["COM1"], topology["C1-SW1-CH1"]));
        }

        /// <summary>
        /// Routing BYPASS sets the third module to b1ch2,b2ch2. After the first two modules are
        /// opened by hand, connecting NORMAL to the same output only brings the third module back
        /// to b1ch1,b2ch1 and leaves the other two open.
        /// </summary>
        [Fact]
        public void TheBypassInputAloneMovesOnlyTheThirdModule()
        {
            var topology = Open(BYPASS_FABRIC, "FR1EightPortBypass");
            topology.Path.Connect(topology["BYPASS"], topology["C2-SW1-CH3"]);
            SimulatedAgMWSwitch.Sessions[0].OpenAll();
            SimulatedAgMWSwitch.Sessions[1].OpenAll();

            Assert.Equal(SwitchPathStatus.CanConnect, topology.Path.CanConnect(topology["NORMAL"], topology["C2-SW1-CH3"]));
            topology.Path.Connect(topology["NORMAL"], topology["C2-SW1-CH3"]);

            Assert.Equal(" |  | b1ch1,b2ch1", Relays());
        }

        /// <summary>
        /// Assert.Throws needs the exact type, so the first three cases must throw Exception
        /// itself. They are a one-channel SetPath, a Disconnect with the output first, and GetPath
        /// for a route that is not made. An unknown name must throw InvalidOperationException.
        /// </summary>
        [Fact]
        public void MisusedPathsAndNamesThrow()
        {
            var topology = Open("Simulate=M9155C");
            var path = topology.Path;

            Assert.Throws<Exception>(() => path.SetPath(new[] { topology["COM1"] }));
            Assert.Throws<Exception>(() => path.Disconnect(topology["C1-SW1-CH1"], topology["COM1"]));
            Assert.Throws<Exception>(() => path.GetPath(topology["COM1"], topology["C1-SW2-CH1"]));
            Assert.Throws<InvalidOperationException>(() => topology["COM3"]);
        }
    }
}
