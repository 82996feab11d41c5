/*
 * Routes one of the source inputs NORMAL, BYPASS or COM1 to one of eight outputs across two or
 * three modules; the third module exists only in the bypass form. Every output is tracked in
 * mCom2Endpoint and the last applied source in mCom2Input, whatever the source is called.
 * DisconnectAll sets a fixed home state and clears both records, and Reset then connects the
 * default pair, which the constructor does at once. SetEndpoint handles the output and the input
 * separately and touches the hardware only for whichever one changed.
 */
using Agilent.AgMWSwitch.Interop;
using Keysight.IINA.mmWave;
using System;

namespace Keysight.IINA.Switch
{
    /// <summary>
    /// This switch path implementation supports a  fabric based on paired M9155C and M9156C.  This has been
    /// verified with an auxiliary multiplexer, formed with an M9156C paired with an M9157C 4:4 test set.
    /// </summary>
    sealed class SwitchPathAuxMultiplexer : SwitchPath
    {
        /// <summary>
        /// Index 0 carries the split-path outputs and feeds index 1, which selects the multiplexer
        /// outputs; index 2, when present, selects between NORMAL and BYPASS.
        /// </summary>
        private readonly IAgMWSwitchRoute[] mSwitchingRoute;
        private ISwitchChannel mDefaultPath1In;
        private ISwitchChannel mDefaultPath1Out;
        /// <summary>
        /// Name of the source applied last; it is empty after DisconnectAll, so the next
        /// SetEndpoint treats the input as changed.
        /// </summary>
        string mCom2Input = "";

        /// <summary>
        /// The routes are stored before Reset because Reset drives the hardware through them; only
        /// the first default pair reaches the base, so the COM2 reset pair is nulls.
        /// </summary>
        public SwitchPathAuxMultiplexer(IAgMWSwitchRoute[] routes, ISwitchChannel defaultPath1In,
            ISwitchChannel defaultPath1Out)
            : base(defaultPath1In, defaultPath1Out)
        {
            mSwitchingRoute = routes;
            mDefaultPath1In = defaultPath1In;
            mDefaultPath1Out = defaultPath1Out;
            Reset();
        }

        public void Reset()
        {
            // Clearing the records first means the following Connect reaches the hardware even if
            // the default was already in place.
            DisconnectAll();

            if (mDefaultPath1In != null && mDefaultPath1Out != null)
                Connect(mDefaultPath1In, mDefaultPath1Out);
        }

        /// <summary>
        /// Opens everything on route 1, closes b1ch1 and b2ch2 on route 0, and on route 2 closes
        /// the same pair the NORMAL input uses. It does not call the base version, so the null COM2
        /// reset pair never reaches SetEndpoint.
        /// </summary>
        public override void DisconnectAll()
        {
            mSwitchingRoute[1].OpenAll(); // M9157C
            mSwitchingRoute[0].CloseChannel("b1ch1"); // M916C-1-CH1
            mSwitchingRoute[0].CloseChannel("b2ch2"); // M916C-2-CH2
            if (mSwitchingRoute.Length > 2)
            {
                mSwitchingRoute[2].CloseChannel("b1ch1");
                mSwitchingRoute[2].CloseChannel("b2ch1");
            }

            mCom2Input = "";
            // mCom1Endpoint is never touched in this class; only this placeholder marks that no
            // output is set.
            mCom2Endpoint = new SwitchChannel(string.Empty, false);
        }

        /// <summary>
        /// Equal requires both the recorded output and the recorded input to match. After NORMAL to
        /// C2-SW1-CH3, asking for BYPASS to C2-SW1-CH3 gives CanConnect, so the input switch still
        /// gets applied. COM2, other sources and unlisted outputs give Unreachable, and a
        /// non-source first channel gives CanOnlySetCom.
        /// </summary>
        public override SwitchPathStatus CanConnect(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            if (!channel1.IsSourceChannel)
                return SwitchPathStatus.CanOnlySetCom;
            switch (channel1.Name)
            {
                case SOURCE_COM1:
                case NORMAL:
                case BYPASS:
                    switch (channel2.Name)
                    {
                        case C2_SW1_CH1:
                        case C2_SW1_CH2:
                        case C2_SW1_CH3:
                        case C2_SW1_CH4:
                        case C2_SW1_CH5:
                        case C2_SW1_CH6:
                        case C1_SW2_CH2:
                        case C1_SW2_CH4:
                            return mCom2Endpoint.Name.Equals(channel2.Name) && mCom2Input.Equals(channel1.Name) ? SwitchPathStatus.Equal : SwitchPathStatus.CanConnect;
                        default:
                            return SwitchPathStatus.Unreachable;
                    }

                default:
                    return SwitchPathStatus.Unreachable;
            }
        }

        /// <summary>
        /// 0 ms when nothing would change, 30 ms for a change to any listed output, and 0 for
        /// anything else.
        /// </summary>
        public override int SettlingTime(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            if (CanConnect(channel1, channel2) == SwitchPathStatus.Equal)
                return 0;
            switch (channel2.Name)
            {
                case C2_SW1_CH1:
                case C2_SW1_CH2:
                case C2_SW1_CH3:
                case C2_SW1_CH4:
                case C2_SW1_CH5:
                case C2_SW1_CH6:
                case C1_SW2_CH2:
                case C1_SW2_CH4:
                    return 30; // ms
            }
            return 0;
        }

        protected override void SetEndpoint(ISwitchChannel input, ISwitchChannel output)
        {
            if (!output.Equals(mCom2Endpoint))
            {
                switch (output.Name)
                {
                    // For a multiplex output, route 0 b1ch1 feeds route 1, whose b1chN picks the
                    // output; C2-SW1-CH4, for example, closes b1ch4 on route 1.
                    case C2_SW1_CH1: // M9157C - MultiplexPath - B - 1
                        mSwitchingRoute[0].CloseChannel("b1ch1");
                        mSwitchingRoute[1].CloseChannel("b1ch1");
                        break;
                    case C2_SW1_CH2: // M9157C - MultiplexPath - B - 2
                        mSwitchingRoute[0].CloseChannel("b1ch1");
                        mSwitchingRoute[1].CloseChannel("b1ch2");
                        break;
                    case C2_SW1_CH3: // M9157C - MultiplexPath - B - 3
                        mSwitchingRoute[0].CloseChannel("b1ch1");
                        mSwitchingRoute[1].CloseChannel("b1ch3");
                        break;
                    case C2_SW1_CH4: // M9157C - MultiplexPath - B - 4
                        mSwitchingRoute[0].CloseChannel("b1ch1");
                        mSwitchingRoute[1].CloseChannel("b1ch4");
                        break;
                    case C2_SW1_CH5: // M9157C - MultiplexPath - B - 5
                        mSwitchingRoute[0].CloseChannel("b1ch1");
                        mSwitchingRoute[1].CloseChannel("b1ch5");
                        break;
                    case C2_SW1_CH6: // M9157C - MultiplexPath - B - 6
                        mSwitchingRoute[0].CloseChannel("b1ch1");
                        mSwitchingRoute[1].CloseChannel("b1ch6");
                        break;

                    // A split-path output first opens everything on route 1, then closes b1ch2 and
                    // one of b2ch1 or b2ch2 on route 0.
                    case C1_SW2_CH2: // M9157C - SplitPath2 - 
                        mSwitchingRoute[1].OpenAll();
                        mSwitchingRoute[0].CloseChannel("b1ch2");
                        mSwitchingRoute[0].CloseChannel("b2ch1");
                        break;
                    case C1_SW2_CH4: // M9157C - SplitPath2 - 
                        mSwitchingRoute[1].OpenAll();
                        mSwitchingRoute[0].CloseChannel("b1ch2");
                        mSwitchingRoute[0].CloseChannel("b2ch2");
                        break;


                    // An unlisted output closes nothing but is still recorded as the endpoint
                    // below.
                    default:
                        break;
                }
                mCom2Endpoint = (SwitchChannel)output;
            }

            // Input selection exists only with three routes; with two, the input name is only
            // recorded.
            if (mSwitchingRoute.Length > 2)
            {
                if (!mCom2Input.Equals(input.Name))
                {
                    switch (input.Name)
                    {
                        case NORMAL: 
                            mSwitchingRoute[2].CloseChannel("b1ch1");
                            mSwitchingRoute[2].CloseChannel("b2ch1");
                            break;
                        case BYPASS: 
                            mSwitchingRoute[2].CloseChannel("b1ch2");
                            mSwitchingRoute[2].CloseChannel("b2ch2");
                            break;

                        default:
                            break;
                    }
                }               
            }
            // Recorded even when no switching happened, so the next CanConnect compares against
            // the name just requested.
            mCom2Input = input.Name;
        }
    }
}
