// Stand-in for the host program's API: the host is not to be had here.

namespace Keysight.IINA.mmWave
{
    /// <summary>
    /// What a switch path answers about a route from a source channel to an output.
    /// </summary>
    public enum SwitchPathStatus
    {
        CanConnect,
        Connected,
        Equal,
        NotSupported,
        OnSourceChannelOnly,
        CanOnlySetCom,
        Unreachable
    }
}
