using Keysight.IINA.mmWave;
using System;

namespace Keysight.IINA.Switch
{
    /// <summary>
    /// Base for the switch fabrics: holds the reset routes and the last output set per common
    /// input, and lets a subclass decide reachability and drive the relays.
    /// </summary>
    abstract class SwitchPath : ISwitchPath
    {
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

        private readonly ISwitchChannel[] mCom1ResetPosition;
        private readonly ISwitchChannel[] mCom2ResetPosition;

        protected abstract void SetEndpoint(ISwitchChannel input, ISwitchChannel output);
        /// <summary>
        /// With only one default route, the COM2 reset pair holds nulls, so subclasses using this
        /// constructor must override DisconnectAll.
        /// </summary>
        protected SwitchPath(ISwitchChannel defaultPath1In, ISwitchChannel defaultPath1Out) : this(defaultPath1In, defaultPath1Out, null, null) { }

        /// <summary>
        /// Empty names mean no output set yet, so the first connection to any real output always
        /// drives the relays.
        /// </summary>
        protected SwitchChannel mCom1Endpoint = new SwitchChannel(string.Empty, false);
        protected SwitchChannel mCom2Endpoint = new SwitchChannel(string.Empty, false);


        protected SwitchPath(ISwitchChannel defaultPath1In, ISwitchChannel defaultPath1Out, ISwitchChannel defaultPath2In, ISwitchChannel defaultPath2Out)
        {
            mCom1ResetPosition = new[] { defaultPath1In, defaultPath1Out };
            mCom2ResetPosition = new[] { defaultPath2In, defaultPath2Out };
        }

        public void Connect(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            // A request that is unreachable, already set, or not from a source channel is silently
            // ignored.
            if (CanConnect(channel1, channel2) == SwitchPathStatus.CanConnect)
                SetEndpoint(channel1, channel2);
        }

        public void Disconnect(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            // Disconnect does not open the route; it puts the input's common back on its default
            // output. NORMAL and BYPASS share COM1's reset pair.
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

        public virtual void DisconnectAll()
        {
            SetEndpoint(mCom1ResetPosition[0], mCom1ResetPosition[1]);
            SetEndpoint(mCom2ResetPosition[0], mCom2ResetPosition[1]);
        }

        public ISwitchChannel[] GetPath(ISwitchChannel channel1, ISwitchChannel channel2)
        {
            // An already-made connection counts as a valid path, so a caller can ask for the
            // current route without error.
            if (channel1.IsSourceChannel &&
                (CanConnect(channel1, channel2) == SwitchPathStatus.CanConnect ||
                 CanConnect(channel1, channel2) == SwitchPathStatus.Equal))
            {
                return new[] { channel1, channel2 };
            }

            throw new Exception("The source channel must be COM1 or COM2");
        }

        public void SetPath(ISwitchChannel[] path)
        {
            // Paths are always a direct input-to-output pair; longer paths are rejected.
            if (path.Length != 2)
                throw new Exception("Setting a path takes only two channels, the input and output.");
            Connect(path[0], path[1]);
        }

        /// <summary>
        /// Settling is reported done at once; callers should wait using SettlingTime instead.
        /// </summary>
        public bool IsSettled => true;

        public bool WaitForSettled(int maximumTime)
        {
            return true; // M9155C and M9156C are always settled 
        }

        public abstract int SettlingTime(ISwitchChannel channel1, ISwitchChannel channel2);

        public abstract SwitchPathStatus CanConnect(ISwitchChannel channel1, ISwitchChannel channel2);

    }
}
