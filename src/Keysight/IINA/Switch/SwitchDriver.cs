/*
 * Opens one COM switch driver for each address in a comma- or semicolon-separated resource string.
 * It then chooses a channel list and a path object, either from the system type or from the driver
 * count and the models the drivers report. Channels, Path and the indexer give nothing usable
 * until Open has run. Each path object is handed the drivers' Route interfaces and closes its
 * default routes as soon as it is built, so a successful Open leaves the hardware in its reset
 * position. Close and Disable act on the opened drivers, and Disable discards any error.
 */
using Agilent.AgMWSwitch.Interop;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Keysight.IINA.mmWave.PathMgmt;

namespace Keysight.IINA.Switch
{
    public class SwitchDriver : SwitchTopology
    {
        /// <summary>
        /// One driver per resource address, kept in the order given; the channel setup methods tell
        /// modules apart only by their index here.
        /// </summary>
        private AgMWSwitch[] mDriver;

        private mmWave.ISwitchChannel[] mChannels;

        private mmWave.ISwitchPath mPath;

        /// <summary>
        /// Optional fabric name from Open; when it matches a known name it overrides the choice by
        /// driver count.
        /// </summary>
        private string mSystemType;

        public override void Open(string resource, string systemType)
        {
            mSystemType = systemType;

            // Both separators split addresses, so "A,B;C" yields three drivers and an address
            // cannot itself contain either character.
            var addressParts = resource.Split(',', ';');
            // Sized before any driver opens, so each driver lands at the index matching its
            // position in the resource string.
            mDriver = new AgMWSwitch[addressParts.Length];

            int index = 0;
            foreach (var address in addressParts)
            {
                OpenDriverInstance(index, address);
                ++index;
            }

            // Channel setup reads each driver's reported model, so it has to follow the loop that
            // opens every driver.
            InitializeChannels();
        }

        /// <summary>
        /// Creates and initializes the driver in slot index. An address containing both "=" and
        /// "Simulate" runs the driver in simulation, with the model taken from the text after the
        /// first "="; any other address talks to hardware with tracing off.
        /// </summary>
        private void OpenDriverInstance(int index, string resource)
        {
            string options;
            string iviOptions;

            if (resource.Contains("=") && resource.Contains("Simulate"))
            {
                // For "Simulate=M9155C" the split gives ["Simulate", "M9155C"], so iviOptions
                // becomes "DriverSetup= Model=M9155C"; any text after a second "=" is dropped.
                var split = resource.Split('=');
                options = "Cache=false, RangeCheck=false, Simulate=true";
                iviOptions = "DriverSetup= Model=" + split[1];
            }
            else
            {
                options = "Cache=false, RangeCheck=false, Simulate=false";
                iviOptions = "DriverSetup= Trace=false";
            }

            Trace.WriteLine("Creating the IVI AgMWSwitch for resource " + resource + ".");
            // Creates the COM driver by class id rather than through a referenced type; where COM
            // gives no type, the class of this assembly with that id stands in for the driver.
            var clsid = new Guid("79C13590-0D8B-42E3-B61A-6286520F9588");
            Type tDriver = Marshal.GetTypeFromCLSID(clsid) ?? typeof(SwitchDriver).Assembly.GetTypes().First(t => t.GUID == clsid);
            mDriver[index] = (AgMWSwitch) Activator.CreateInstance(tDriver);

            Trace.WriteLine("Calling IVI Initialize method on the IVI driver.");
            // The whole address, simulation text included, is passed as the resource name, and the
            // two option strings are joined with a comma; the two false arguments skip the ID
            // query and the reset.
            mDriver[index].Initialize(resource, false, false, options + "," + iviOptions);
            Trace.WriteLine("Successfully opened the PXI driver.  Model=" + mDriver[index].Identity.InstrumentModel);
        }
        /// <summary>
        /// Returns at once if Open never ran; closes the drivers but leaves the array, channels and
        /// path in place.
        /// </summary>
        public override void Close()
        {
            if (mDriver == null)
                return;

            // Closes every driver; a failed open leaves the slots after it null.
            foreach (var driver in mDriver)
            {
                driver?.Close();
            }
        }

        /// <summary>
        /// The system type is compared after upper-casing, so "fr1EightPortBypass" also matches. An
        /// empty or unknown type falls through to the driver count: one driver uses the
        /// single-module layouts, two use the dual-module ones, and any other count throws.
        /// </summary>
        private void InitializeChannels()
        {
            if (!String.IsNullOrEmpty(mSystemType))
            {
                switch (mSystemType.ToUpper())
                {
                    // Forces the dual-module layout whatever the count; that method reads
                    // mDriver[1], so the resource needs at least two addresses.
                    case "FR1EIGHTPORT":
                        InitializeChannelsDualModules();
                        return;
                    case "FR1EIGHTPORTBYPASS":
                        // Requires exactly three drivers; the method checks the count and the
                        // order of models itself.
                        InitializeChannelsWithBypass();
                        return;
                }
            }

            switch (mDriver.Length)
            {
                case 1:
                    InitializeChannelsSingleModule();
                    break;
                case 2:
                    InitializeChannelsDualModules();
                    break;
                default:
                    throw new Exception(String.Format("This driver doesn't support a switch fabric with {0} modules", mDriver.Length));
            }
        }

        /// <summary>
        /// Builds the channel list for the model the first driver reports; the path receives COM1
        /// and COM2 with their default outputs, which it closes at once.
        /// </summary>
        private void InitializeChannelsSingleModule()
        {
            switch (mDriver[0].Identity.InstrumentModel)
            {
                case "M9155C":
                    mChannels = new mmWave.ISwitchChannel[]         // Switch model M9155
                    {
                        new SwitchChannel("COM1", true),
                        new SwitchChannel("COM2", true),
                        new SwitchChannel("C1-SW1-CH1", false),
                        new SwitchChannel("C1-SW1-CH2", false),
                        new SwitchChannel("C1-SW2-CH1", false),
                        new SwitchChannel("C1-SW2-CH2", false)
                    };
                    // The COM1 default is Channels[2] (C1-SW1-CH1) and the COM2 default is
                    // Channels[4] (C1-SW2-CH1); Channels reads mChannels, so the array must be
                    // assigned before this line.
                    mPath = new SwitchPathM9155C(mDriver[0].Route, Channels[0], Channels[2], Channels[1], Channels[4]);
                    break;
                case "M9161D":
                    mChannels = new mmWave.ISwitchChannel[]
                    {
                        new SwitchChannel("COM1", true),
                        new SwitchChannel("COM2", true),
                        new SwitchChannel("C1-SW1-CH1", false),
                        new SwitchChannel("C1-SW1-CH2", false),
                        new SwitchChannel("C1-SW1-CH3", false),
                        new SwitchChannel("C1-SW1-CH4", false),
                        new SwitchChannel("C1-SW2-CH1", false),
                        new SwitchChannel("C1-SW2-CH2", false),
                        new SwitchChannel("C1-SW2-CH3", false),
                        new SwitchChannel("C1-SW2-CH4", false)
                    };
                    // With four outputs per switch, the COM2 default sits at index 6, which is
                    // C1-SW2-CH1.
                    mPath = new SwitchPathM9161D(mDriver[0].Route, Channels[0], Channels[2], Channels[1], Channels[6]);
                    break;
                case "M9156C":
                    mChannels = new mmWave.ISwitchChannel[]
                    {
                        new SwitchChannel("COM1", true),
                        new SwitchChannel("COM2", true),
                        new SwitchChannel("C1-SW1-CH2", false),
                        new SwitchChannel("C1-SW1-CH4", false),
                        new SwitchChannel("C1-SW2-CH2", false),
                        new SwitchChannel("C1-SW2-CH4", false)
                    };
                    // This model lists only CH2 and CH4 per switch; the defaults C1-SW1-CH2 and
                    // C1-SW2-CH2 map in the path to hardware channels b1ch1 and b2ch1.
                    mPath = new SwitchPathM9156C(mDriver[0].Route, Channels[0], Channels[2], Channels[1], Channels[4]);
                    break;
                default:
                    throw new Exception("This driver doesn't support a switch with an InstrumentModel of " +
                                                    mDriver[0].Identity.InstrumentModel);
            }
        }

        /// <summary>
        /// Accepts only the pairs M9155C+M9155C and M9156C+M9157C, in resource order; any other
        /// pair throws a message naming both models.
        /// </summary>
        private void InitializeChannelsDualModules()
        {
            // Dual switch module support
            switch (mDriver[0].Identity.InstrumentModel)
            {
                case "M9155C":
                    if (mDriver[1].Identity.InstrumentModel == "M9155C")
                    {
                        mChannels = new mmWave.ISwitchChannel[]         // Dual Switch model M9155
                        {
                            new SwitchChannel("COM1", true),    // Com1 (In) full band       
                            new SwitchChannel("COM2", true),    // Com2 (In) full band
                            new SwitchChannel("C1-SW1-CH2", false), // C1-SW1-CH2 (Out) full band to COM1
                            new SwitchChannel("C2-SW1-CH1", false), // C2-SW1-CH1 (Out) full band to COM1
                            new SwitchChannel("C2-SW1-CH2", false), // C2-SW1-CH2 (Out) full band to COM1
                            new SwitchChannel("C1-SW2-CH2", false), // C1-SW2-CH2 (Out) full band to COM2            
                            new SwitchChannel("C2-SW2-CH1", false), // C2-SW2-CH1 (Out) full band to COM2
                            new SwitchChannel("C2-SW2-CH2", false)  // C2-SW2-CH2 (Out) full band to COM2
                        };
                        // The defaults are COM1 to Channels[2] (C1-SW1-CH2) and COM2 to
                        // Channels[5] (C1-SW2-CH2); the two routes go to the path in driver order.
                        mPath = new SwitchPathDualM9155C(new IAgMWSwitchRoute[] { mDriver[0].Route, mDriver[1].Route }, Channels[0], Channels[2], Channels[1], Channels[5]);
                        return;
                    }
                    throw new Exception("This driver doesn't support a fabric with a switch having InstrumentModels of " + mDriver[0].Identity.InstrumentModel + " and " + mDriver[1].Identity.InstrumentModel);
                case "M9156C":
                    if (mDriver[1].Identity.InstrumentModel == "M9157C")
                    {
                        mChannels = new mmWave.ISwitchChannel[]    // M9156 + M9157 aux-mux
                        {
                            new SwitchChannel("NORMAL", true),    // SP4-1 input on M9157C #0 (In)
                            new SwitchChannel("C2-SW1-CH1", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH2", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH3", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH4", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH5", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH6", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C1-SW2-CH1", false), // M9156C SP4T-1 (Out)
                            new SwitchChannel("C1-SW2-CH2", false), // M9156C SP4T-2 (Out)
                            new SwitchChannel("C1-SW2-CH4", false)  // M9156C SP4T-4 (Out) 
                        };
                        // There is a single source, NORMAL, and it resets to Channels[1], which is
                        // C2-SW1-CH1; route 0 is the M9156C and route 1 the M9157C.
                        mPath = new SwitchPathAuxMultiplexer(new IAgMWSwitchRoute[] { mDriver[0].Route, mDriver[1].Route }, Channels[0], Channels[1]);
                        break;
                    }

                    throw new Exception("This driver doesn't support a fabric with a switch having InstrumentModels of " + mDriver[0].Identity.InstrumentModel + " and " + mDriver[1].Identity.InstrumentModel);

                default:
                    throw new Exception("This driver doesn't support a fabric with a switch having InstrumentModels of " + mDriver[0].Identity.InstrumentModel + " and " + mDriver[1].Identity.InstrumentModel);

            }


        }

        /// <summary>
        /// Checks for exactly three drivers ordered M9156C, M9157C, M9155C, each failure naming
        /// what was found. It then builds the aux-multiplexer layout with both NORMAL and BYPASS as
        /// sources, and the third route switches between them.
        /// </summary>
        private void InitializeChannelsWithBypass()
        {
            if (mDriver.Length != 3)
            {
                throw new Exception(
                    $"The 8 port Bypass switch fabric must have references to three switches in the assembly reference, not {mDriver.Length}");
            }

            if (mDriver[0].Identity.InstrumentModel != "M9156C")
            {
                throw new Exception(
                    "The 8 port Bypass switch fabric must have an M9156C as the first instrument on the resource list, not  " +
                    mDriver[0].Identity.InstrumentModel + " ");
            }

            if (mDriver[1].Identity.InstrumentModel != "M9157C")
            {

                throw new Exception(
                    "The 8 port Bypass switch fabric must have an M9157C as the second instrument on the resource list, not  " +
                    mDriver[1].Identity.InstrumentModel + " ");

            }

            if (mDriver[2].Identity.InstrumentModel != "M9155C")
            {
                throw new Exception(
                    "The 8 port Bypass switch fabric must have an M9155C as the third instrument on the resource list, not  " +
                    mDriver[2].Identity.InstrumentModel + " ");

            }

            mChannels = new mmWave.ISwitchChannel[]    // M9156 + M9157 aux-mux + M9155 and bypass
            {
                            new SwitchChannel("NORMAL", true),    // SP4-1 input on M9157C #0 (In)
                            new SwitchChannel("BYPASS", true),    // SP4-1 input on M9157C #2 (In)
                            new SwitchChannel("C2-SW1-CH1", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH2", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH3", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH4", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH5", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C2-SW1-CH6", false), // M9157C SP4T-1 (out))
                            new SwitchChannel("C1-SW2-CH1", false), // M9156C SP4T-1 (Out)
                            new SwitchChannel("C1-SW2-CH2", false), // M9156C SP4T-2 (Out)
                            new SwitchChannel("C1-SW2-CH4", false)  // M9156C SP4T-4 (Out) 
            };
            // Because BYPASS takes index 1, the default output moves to Channels[2], still
            // C2-SW1-CH1, unlike the two-module aux layout where it is Channels[1].
            mPath =new SwitchPathAuxMultiplexer(new IAgMWSwitchRoute[] {mDriver[0].Route, mDriver[1].Route, mDriver[2].Route}, Channels[0],Channels[2]);


        }

        /// <summary>
        /// Both stay null until Open picks a layout.
        /// </summary>
        public override mmWave.ISwitchChannel[] Channels => mChannels;

        public override mmWave.ISwitchPath Path => mPath;

        /// <summary>
        /// Opens every route on each driver in turn. The single try wraps the whole loop, so an
        /// exception from one driver ends the loop for the drivers after it and is discarded. A
        /// call before Open, with a null array, also returns without error.
        /// </summary>
        public override void Disable()
        {
            try
            {
                foreach (var driver in mDriver)
                {
                    driver.Route.OpenAll();
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Matches Name exactly and case-sensitively; First throws if no channel has that name, and
        /// the call also fails before Open, when Channels is null.
        /// </summary>
        public override mmWave.ISwitchChannel this[string name] => Channels.First(c => c.Name == name);
    }
}
