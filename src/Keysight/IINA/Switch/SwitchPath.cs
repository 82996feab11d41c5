/*
 * Holds the shared logic for routing a source channel to one output, plus three subclasses that
 * each drive a single module's route interface. Connect asks the subclass's CanConnect, and only
 * on a CanConnect answer calls SetEndpoint, which closes hardware channels and records the new
 * output in mCom1Endpoint or mCom2Endpoint. That recorded endpoint is what lets a repeat request
 * report Connected and skip the hardware. Disconnecting never opens a route: it switches the
 * source back to the reset output given at construction.
 */
using Keysight.IINA.mmWave;
using System;
using System.Diagnostics;
using Agilent.AgMWSwitch.Interop;

namespace Keysight.IINA.Switch
{
    abstract class SwitchPath : ISwitchPath
    {
        /// <summary>
        /// Every routing decision is made on these names, so they have to equal the names
        /// SwitchDriver gives its channels.
        /// </summary>
        internal const string SOURCE_COM1 = "COM1";
        internal const string SOURCE_COM2 = "COM2";
        internal const string NORMAL = "NORMAL";
        internal const string BYPASS = "BYPASS";

        internal const string C1_SW1_CH1 = "C1-SW1-CH1";
        internal const string C1_SW1_CH2 = "C1-SW1-CH2";
        internal const string C1_SW1_CH3 = "C1-SW1-CH3";
        internal const string C1_SW1_CH4 = "C1-SW1-CH4";

        internal const string C1_SW2_CH1 = "C1-SW2-CH1";
        internal const string C1_SW2_CH2 = "C1-SW2-CH2";
        internal const string C1_SW2_CH3 = "C1-SW2-CH3";
        internal const string C1_SW2_CH4 = "C1-SW2-CH4";

        internal const string C2_SW1_CH1 = "C2-SW1-CH1";
        internal const string C2_SW1_CH2 = "C2-SW1-CH2";
        internal const string C2_SW1_CH3 = "C2-SW1-CH3";
        internal const string C2_SW1_CH4 = "C2-SW1-CH4";
        internal const string C2_SW1_CH5 = "C2-SW1-CH5";
        internal const string C2_SW1_CH6 = "C2-SW1-CH6";

        internal const string C2_SW2_CH1 = "C2-SW2-CH1";
        internal const string C2_SW2_CH2 = "C2-SW2-CH2";
        internal const string C2_SW2_CH3 = "C2-SW2-CH3";
        internal const string C2_SW2_CH4 = "C2-SW2-CH4";

        /// <summary>
        /// Each holds {input, output} as passed to the constructor; Disconnect and DisconnectAll
        /// replay them through SetEndpoint.
        /// </summary>
        private readonly ISwitchChannel[] mCom1ResetPosition;
        private readonly ISwitchChannel[] mCom2ResetPosition;

        /// <summary>
        /// Drives the hardware for the input-to-output pair and updates the endpoint record; it is
        /// reached only through Connect, Disconnect and DisconnectAll.
        /// </summary>
        protected abstract void SetEndpoint(ISwitchChannel input, ISwitchChannel output);
        /// <summary>
        /// Leaves the COM2 reset pair as two nulls; the aux multiplexer, which uses this form,
        /// overrides DisconnectAll so that pair is not replayed.
        /// </summary>
        protected SwitchPath(ISwitchChannel defaultPath1In, ISwitchChannel defaultPath1Out) : this(defaultPath1In, defaultPath1Out, null, null) { }

        /// <summary>
        /// Empty-named placeholders mean nothing is connected yet, so the first Connect for each
        /// COM always reaches the hardware. Field initializers run before any constructor body, so
        /// these exist when a subclass constructor calls Connect.
        /// </summary>
        protected SwitchChannel mCom1Endpoint = new SwitchChannel(string.Empty, false);
        protected SwitchChannel mCom2Endpoint = new SwitchChannel(string.Empty, false);


        protected SwitchPath(ISwitchChannel defaultPath1In, ISwitchChannel defaultPath1Out, ISwitchChannel defaultPath2In, ISwitchChannel defaultPath2Out)
        {
            mCom1ResetPosition = new[] { defaultPath1In, defaultPath1Out };
            mCom2ResetPosition = new[] { defaultPath2In, defaultPath2Out };
        }

        /// <summary>
        /// Any status other than CanConnect (Connected, Equal, NotSupported, Unreachable and the
        /// others) returns without an error or a hardware call; asking again for the recorded
        /// output is a no-op.
        /// </summary>
        public void Connect(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            if (CanConnect(channel1, channel2) == SwitchPathStatus.CanConnect)
                SetEndpoint(channel1, channel2);
        }

        /// <summary>
        /// Ignores channel2 and returns the source's COM to its reset output; NORMAL and BYPASS
        /// share the COM1 reset pair, and any other source name throws.
        /// </summary>
        public void Disconnect(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            switch (channel1.Name)
            {
                case SOURCE_COM1:
                case NORMAL:
                case BYPASS:
                    SetEndpoint(mCom1ResetPosition[0], mCom1ResetPosition[1]);
                    return;
                case SOURCE_COM2:
                    SetEndpoint(mCom2ResetPosition[0], mCom2ResetPosition[1]);
                    return;
            }

            throw new Exception("The source channel must be COM1 or COM2");
        }

        /// <summary>
        /// Resets COM1 and then COM2; it is virtual so that a fabric with one source can replace
        /// it.
        /// </summary>
        public virtual void DisconnectAll()
        {
            SetEndpoint(mCom1ResetPosition[0], mCom1ResetPosition[1]);
            SetEndpoint(mCom2ResetPosition[0], mCom2ResetPosition[1]);
        }

        /// <summary>
        /// Returns {channel1, channel2} when channel1 is a source and the pair is connectable,
        /// already connected or equal, without touching the hardware; CanConnect may run up to
        /// three times. Every other case throws the COM1/COM2 message, NotSupported and Unreachable
        /// included.
        /// </summary>
        public ISwitchChannel[] GetPath(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            if (channel1.IsSourceChannel &&
                (CanConnect(channel1, channel2) == SwitchPathStatus.CanConnect ||
                 CanConnect(channel1, channel2) == SwitchPathStatus.Equal ||
                 CanConnect(channel1, channel2) == SwitchPathStatus.Connected))
            {
                return new[] { channel1, channel2 };
            }

            throw new Exception("The source channel must be COM1 or COM2");
        }

        /// <summary>
        /// Accepts only the two-element shape GetPath returns; any other length throws before
        /// Connect runs.
        /// </summary>
        public void SetPath(ISwitchChannel[] path)
        {
            if (path.Length != 2)
                throw new Exception("Setting a path takes only two channels, the input and output.");
            Connect(path[0], path[1]);
        }

        /// <summary>
        /// Both settle checks answer true at once, and WaitForSettled never reads maximumTime.
        /// </summary>
        public bool IsSettled => true;

        public bool WaitForSettled(int maximumTime)
        {
            return true; // M9155C and M9156C are always settled 
        }

        public abstract int SettlingTime(ISwitchChannel channel1, ISwitchChannel channel2);

        public abstract SwitchPathStatus CanConnect(ISwitchChannel channel1, ISwitchChannel channel2);

    }

    /// <summary>
    /// Routes COM1 to C1-SW1-CH1 or CH2 and COM2 to C1-SW2-CH1 or CH2 on one module; the hardware
    /// names follow the logical ones, so CH1 is b1ch1 or b2ch1.
    /// </summary>
    internal sealed class SwitchPathM9155C : SwitchPath
    {
        readonly IAgMWSwitchRoute mSwitchingRoute;

        internal SwitchPathM9155C(
            IAgMWSwitchRoute route,
            ISwitchChannel defaultPath1In, ISwitchChannel defaultPath1Out,
            ISwitchChannel defaultPath2In, ISwitchChannel defaultPath2Out) :
            base(
                defaultPath1In, defaultPath1Out,
                defaultPath2In, defaultPath2Out)
        {
            // The route has to be stored before the Connect calls below, because SetEndpoint uses
            // it.
            mSwitchingRoute = route;

            Connect(defaultPath1In, defaultPath1Out);
            Connect(defaultPath2In, defaultPath2Out);
        }

        /// <summary>
        /// A non-source first channel gives OnSourceChannelOnly. A source other than COM1/COM2,
        /// such as NORMAL, or an output not on that COM's switch, gives NotSupported. Otherwise the
        /// result is Connected if the output is the recorded endpoint, else CanConnect.
        /// </summary>
        public override SwitchPathStatus CanConnect(
            ISwitchChannel channel1, ISwitchChannel channel2)
        {
            if (!channel1.IsSourceChannel)
            {
                return SwitchPathStatus.OnSourceChannelOnly;
            }

            switch (channel1.Name)
            {
                case SOURCE_COM1:
                    switch (channel2.Name)
                    {
                        case C1_SW1_CH1:
                        case C1_SW1_CH2:
                            if (mCom1Endpoint.Name.Equals(channel2.Name))
                            {
                                return SwitchPathStatus.Connected;
                            }
                            return SwitchPathStatus.CanConnect;
                            

                        default:
                            return SwitchPathStatus.NotSupported;
                    }

                case SOURCE_COM2:
                    switch (channel2.Name)
                    {
                        case C1_SW2_CH1:
                        case C1_SW2_CH2:
                            if (mCom2Endpoint.Name.Equals(channel2.Name))
                            {
                                return SwitchPathStatus.Connected;
                            }
                            return SwitchPathStatus.CanConnect;
                            
                        default:
                            return SwitchPathStatus.NotSupported;
                    }

            }

            return SwitchPathStatus.NotSupported;
        }

        /// <summary>
        /// Fixed at 1 for any pair, including one already connected.
        /// </summary>
        public override int SettlingTime(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            return 1;
        }

        /// <summary>
        /// Acts only when the output differs from the recorded endpoint. The output is cast to
        /// SwitchChannel, so any other ISwitchChannel implementation throws InvalidCastException.
        /// An output name outside the cases is still recorded, though no channel closes, and an
        /// input other than COM1/COM2 throws.
        /// </summary>
        protected override void SetEndpoint(
            ISwitchChannel input, ISwitchChannel output)
        {
            switch (input.Name)
            {
                case SOURCE_COM1:
                    if (!output.Equals(mCom1Endpoint))
                    {
                        switch (output.Name)
                        {
                            case C1_SW1_CH1:
                                mSwitchingRoute.CloseChannel("b1ch1");
                                break;

                            case C1_SW1_CH2:
                                mSwitchingRoute.CloseChannel("b1ch2");
                                break;

                        }
                        mCom1Endpoint = (SwitchChannel)output;
                    }

                    break;

                case SOURCE_COM2:
                    if (!output.Equals(mCom2Endpoint))
                    {
                        switch (output.Name)
                        {
                            case C1_SW2_CH1:
                                mSwitchingRoute.CloseChannel("b2ch1");
                                break;

                            case C1_SW2_CH2:
                                mSwitchingRoute.CloseChannel("b2ch2");
                                break;
                        }
                        mCom2Endpoint = (SwitchChannel)output;
                    }

                    break;

                default:
                    throw new ApplicationException("Error in the implementation, shouldn't ever get here!");

            }

        }

    }

    /// <summary>
    /// Same logic as the M9155C path, but this module's logical outputs CH2 and CH4 map onto
    /// hardware channels 1 and 2. For example, COM1 to C1-SW1-CH4 closes "b1ch2", and COM2 to
    /// C1-SW2-CH2 closes "b2ch1".
    /// </summary>
    internal sealed class SwitchPathM9156C : SwitchPath
    {
        readonly IAgMWSwitchRoute mSwitchingRoute;

        internal SwitchPathM9156C(
            IAgMWSwitchRoute route,
            ISwitchChannel defaultPath1In, ISwitchChannel defaultPath1Out,
            ISwitchChannel defaultPath2In, ISwitchChannel defaultPath2Out) :
            base(
                defaultPath1In, defaultPath1Out,
                defaultPath2In, defaultPath2Out)
        {
            // Stored before the default Connect calls because SetEndpoint closes channels through
            // it.
            mSwitchingRoute = route;

            Connect(defaultPath1In, defaultPath1Out);
            Connect(defaultPath2In, defaultPath2Out);
        }

        /// <summary>
        /// Returns the same statuses as the M9155C path; only the accepted output names differ.
        /// </summary>
        public override SwitchPathStatus CanConnect(
            ISwitchChannel channel1, ISwitchChannel channel2)
        {
            if (!channel1.IsSourceChannel)
            {
                return SwitchPathStatus.OnSourceChannelOnly;
            }

            switch (channel1.Name)
            {
                case SOURCE_COM1:
                    switch (channel2.Name)
                    {
                        case C1_SW1_CH2:
                        case C1_SW1_CH4:
                            if (mCom1Endpoint.Name.Equals(channel2.Name))
                            {
                                return SwitchPathStatus.Connected;
                            }
                            return SwitchPathStatus.CanConnect;
                            

                        default:
                            return SwitchPathStatus.NotSupported;
                    }

                case SOURCE_COM2:
                    switch (channel2.Name)
                    {
                        case C1_SW2_CH2:
                        case C1_SW2_CH4:
                            if (mCom2Endpoint.Name.Equals(channel2.Name))
                            {
                                return SwitchPathStatus.Connected;
                            }
                            return SwitchPathStatus.CanConnect;
                            
                        default:
                            return SwitchPathStatus.NotSupported;
                    }

            }

            return SwitchPathStatus.NotSupported;

        }
        /// <summary>
        /// Fixed at 30 for any pair.
        /// </summary>
        public override int SettlingTime(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            return 30;
        }

        /// <summary>
        /// Closes nothing when the output is already recorded; a new output is recorded after its
        /// channel closes.
        /// </summary>
        protected override void SetEndpoint(
            ISwitchChannel input, ISwitchChannel output)
        {
            switch (input.Name)
            {
                case SOURCE_COM1:
                    if (!output.Equals(mCom1Endpoint))
                    {
                        switch (output.Name)
                        {
                            case C1_SW1_CH2:
                                mSwitchingRoute.CloseChannel("b1ch1");
                                break;

                            case C1_SW1_CH4:
                                mSwitchingRoute.CloseChannel("b1ch2");
                                break;

                        }
                        mCom1Endpoint = (SwitchChannel)output;
                    }

                    break;

                case SOURCE_COM2:
                    if (!output.Equals(mCom2Endpoint))
                    {
                        switch (output.Name)
                        {
                            case C1_SW2_CH2:
                                mSwitchingRoute.CloseChannel("b2ch1");
                                break;

                            case C1_SW2_CH4:
                                mSwitchingRoute.CloseChannel("b2ch2");
                                break;
                        }
                        mCom2Endpoint = (SwitchChannel)output;
                    }

                    break;

                default:
                    throw new ApplicationException("Error in the implementation, shouldn't ever get here!");

            }

        }

    }

    /// <summary>
    /// Routes each COM to four outputs with a direct mapping, so C1-SWn-CHm closes "bnchm"; for
    /// example, COM2 to C1-SW2-CH3 closes "b2ch3".
    /// </summary>
    internal sealed class SwitchPathM9161D : SwitchPath
    {
        readonly IAgMWSwitchRoute mSwitchingRoute;

        internal SwitchPathM9161D(
            IAgMWSwitchRoute route,
            ISwitchChannel defaultPath1In, ISwitchChannel defaultPath1Out,
            ISwitchChannel defaultPath2In, ISwitchChannel defaultPath2Out) :
            base(
                defaultPath1In, defaultPath1Out,
                defaultPath2In, defaultPath2Out)
        {
            // Stored before the default Connect calls because SetEndpoint closes channels through
            // it.
            mSwitchingRoute = route;

            Connect(defaultPath1In, defaultPath1Out);
            Connect(defaultPath2In, defaultPath2Out);
        }

        /// <summary>
        /// Accepts CH1 to CH4 on the source's own switch; NORMAL, BYPASS and outputs on the other
        /// switch give NotSupported.
        /// </summary>
        public override SwitchPathStatus CanConnect(
            ISwitchChannel channel1, ISwitchChannel channel2)
        {
            if (!channel1.IsSourceChannel)
            {
                return SwitchPathStatus.OnSourceChannelOnly;
            }

            switch (channel1.Name)
            {
                case SOURCE_COM1:
                    switch (channel2.Name)
                    {
                        case C1_SW1_CH1:
                        case C1_SW1_CH2:
                        case C1_SW1_CH3:
                        case C1_SW1_CH4:
                            if (mCom1Endpoint.Name.Equals(channel2.Name))
                            {
                                return SwitchPathStatus.Connected;
                            }
                            return SwitchPathStatus.CanConnect;

                        default:
                            return SwitchPathStatus.NotSupported;
                    }

                case SOURCE_COM2:
                    switch (channel2.Name)
                    {
                        case C1_SW2_CH1:
                        case C1_SW2_CH2:
                        case C1_SW2_CH3:
                        case C1_SW2_CH4:
                            if (mCom2Endpoint.Name.Equals(channel2.Name))
                            {
                                return SwitchPathStatus.Connected;
                            }
                            return SwitchPathStatus.CanConnect;
                            
                        default:
                            return SwitchPathStatus.NotSupported;
                    }

            }

            return SwitchPathStatus.NotSupported;
        }
        /// <summary>
        /// Fixed at 30 for any pair.
        /// </summary>
        public override int SettlingTime(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            return 30;
        }

        /// <summary>
        /// The cast and the no-op for the recorded output behave as in the other single-module
        /// paths; an input other than COM1/COM2 throws.
        /// </summary>
        protected override void SetEndpoint(
            ISwitchChannel input, ISwitchChannel output)
        {
            switch (input.Name)
            {
                case SOURCE_COM1:
                    if (!output.Equals(mCom1Endpoint))
                    {
                        switch (output.Name)
                        {
                            case C1_SW1_CH1:
                                mSwitchingRoute.CloseChannel("b1ch1");
                                break;

                            case C1_SW1_CH2:
                                mSwitchingRoute.CloseChannel("b1ch2");
                                break;

                            case C1_SW1_CH3:
                                mSwitchingRoute.CloseChannel("b1ch3");
                                break;

                            case C1_SW1_CH4:
                                mSwitchingRoute.CloseChannel("b1ch4");
                                break;
                        }
                        mCom1Endpoint = (SwitchChannel)output;
                    }

                    break;

                case SOURCE_COM2:
                    if (!output.Equals(mCom2Endpoint))
                    {
                        switch (output.Name)
                        {
                            case C1_SW2_CH1:
                                mSwitchingRoute.CloseChannel("b2ch1");
                                break;

                            case C1_SW2_CH2:
                                mSwitchingRoute.CloseChannel("b2ch2");
                                break;

                            case C1_SW2_CH3:
                                mSwitchingRoute.CloseChannel("b2ch3");
                                break;

                            case C1_SW2_CH4:
                                mSwitchingRoute.CloseChannel("b2ch4");
                                break;

                        }
                        mCom2Endpoint = (SwitchChannel)output;
                    }

                    break;

                default:
                    throw new ApplicationException("Error in the implementation, shouldn't ever get here!");

            }
        }
    }
}
