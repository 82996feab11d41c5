// Stand-in for the host program's API: the host is not to be had here.

namespace Keysight.IINA.mmWave
{
    /// <summary>
    /// Routes between the source channels and the outputs of a switch fabric.
    /// </summary>
    public interface ISwitchPath
    {
        void Connect(ISwitchChannel channel1, ISwitchChannel channel2);
        void Disconnect(ISwitchChannel channel1, ISwitchChannel channel2);
        void DisconnectAll();
        ISwitchChannel[] GetPath(ISwitchChannel channel1, ISwitchChannel channel2);
        void SetPath(ISwitchChannel[] path);
        bool IsSettled { get; }
        bool WaitForSettled(int maximumTime);
        int SettlingTime(ISwitchChannel channel1, ISwitchChannel channel2);
        SwitchPathStatus CanConnect(ISwitchChannel channel1, ISwitchChannel channel2);
    }
}
