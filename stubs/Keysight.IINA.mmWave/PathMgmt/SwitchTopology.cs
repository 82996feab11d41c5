// Stand-in for the host program's API: the host is not to be had here.

namespace Keysight.IINA.mmWave.PathMgmt
{
    /// <summary>
    /// A switch fabric as the host loads it: opened on a resource list, then routed through Path.
    /// </summary>
    public abstract class SwitchTopology
    {
        public abstract void Open(string resource, string systemType);
        public abstract void Close();
        public abstract ISwitchChannel[] Channels { get; }
        public abstract ISwitchPath Path { get; }
        public abstract void Disable();
        public abstract ISwitchChannel this[string name] { get; }
    }
}
