/*
 * Routes COM1 and COM2 each to three outputs across two modules. The C1 outputs close one channel
 * on route 0, while the C2 outputs close channel 1 of that COM's switch on route 0, which leads
 * into route 1, and then pick the output there. Tracking and Connect work as in the other paths,
 * except that the current output is reported as Equal rather than Connected.
 */
using Agilent.AgMWSwitch.Interop;
using Keysight.IINA.mmWave;
using System;

namespace Keysight.IINA.Switch
{
    sealed class SwitchPathDualM9155C : SwitchPath
    {
        private readonly IAgMWSwitchRoute[] mSwitchingRoute;

        internal SwitchPathDualM9155C(IAgMWSwitchRoute[] routes, ISwitchChannel defaultPath1In,
                                ISwitchChannel defaultPath1Out, ISwitchChannel defaultPath2In, ISwitchChannel defaultPath2Out)
            : base(defaultPath1In, defaultPath1Out, defaultPath2In, defaultPath2Out)
        {
            // The routes are stored before the default Connect calls; SwitchDriver passes COM1 to
            // C1-SW1-CH2 and COM2 to C1-SW2-CH2 as defaults.
            mSwitchingRoute = routes;

            Connect(defaultPath1In, defaultPath1Out);
            Connect(defaultPath2In, defaultPath2Out);
        }

        /// <summary>
        /// A non-source first channel gives CanOnlySetCom; other sources and outputs not on the
        /// source's switch give Unreachable. The recorded output gives Equal, so Connect skips it
        /// while GetPath still accepts it.
        /// </summary>
        public override SwitchPathStatus CanConnect(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            if (!channel1.IsSourceChannel)
                return SwitchPathStatus.CanOnlySetCom;
            switch (channel1.Name)
            {
                case SOURCE_COM1:
                    switch (channel2.Name)
                    {
                        case C1_SW1_CH2:
                        case C2_SW1_CH1:
                        case C2_SW1_CH2:
                            return (mCom1Endpoint.Name.Equals(channel2.Name)) ? SwitchPathStatus.Equal : SwitchPathStatus.CanConnect;

                        default:
                            return SwitchPathStatus.Unreachable;
                    }

                case SOURCE_COM2:
                    switch (channel2.Name)
                    {
                        case C1_SW2_CH2:
                        case C2_SW2_CH1:
                        case C2_SW2_CH2:
                            return (mCom2Endpoint.Name.Equals(channel2.Name)) ? SwitchPathStatus.Equal : SwitchPathStatus.CanConnect;

                        default:
                            return SwitchPathStatus.Unreachable;
                    }
                default:
                    return SwitchPathStatus.Unreachable;
            }
        }

        /// <summary>
        /// Fixed at 15 for any pair, including the current one.
        /// </summary>
        public override int SettlingTime(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            return 15; // ms
        }

        /// <summary>
        /// COM2 to C2-SW2-CH2 closes b2ch1 on route 0 and b2ch2 on route 1, while COM1 to
        /// C1-SW1-CH2 closes only b1ch2 on route 0. Unlisted output names are recorded without
        /// switching, and the cast requires a SwitchChannel.
        /// </summary>
        protected override void SetEndpoint(ISwitchChannel input, ISwitchChannel output)
        {
            switch (input.Name)
            {
                case SOURCE_COM1:
                    if (!output.Equals(mCom1Endpoint))
                    {
                        switch (output.Name)
                        {
                            case C1_SW1_CH2:
                                mSwitchingRoute[0].CloseChannel("b1ch2");
                                break;
                            case C2_SW1_CH1:
                                mSwitchingRoute[0].CloseChannel("b1ch1");
                                mSwitchingRoute[1].CloseChannel("b1ch1");
                                break;
                            case C2_SW1_CH2:
                                mSwitchingRoute[0].CloseChannel("b1ch1");
                                mSwitchingRoute[1].CloseChannel("b1ch2");
                                break;
                            default:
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
                                mSwitchingRoute[0].CloseChannel("b2ch2");
                                break;
                            case C2_SW2_CH1:
                                mSwitchingRoute[0].CloseChannel("b2ch1");
                                mSwitchingRoute[1].CloseChannel("b2ch1");
                                break;
                            case C2_SW2_CH2:
                                mSwitchingRoute[0].CloseChannel("b2ch1");
                                mSwitchingRoute[1].CloseChannel("b2ch2");
                                break;

                            default:
                                break;
                        }
                        mCom2Endpoint = (SwitchChannel)output;
                    }
                    break;
                default:
                    // Reached when the input is not COM1 or COM2; Connect never gets here for such
                    // inputs because CanConnect answers Unreachable.
                    throw new ApplicationException("Error in the implementation, shouldn't ever get here!");
            }
        }
    }
}
