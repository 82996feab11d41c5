// Stand-in for the host program's API: the host is not to be had here.

namespace Keysight.IINA.mmWave
{
    /// <summary>
    /// A named input or output of a switch fabric and its ratings, as the host reads them.
    /// </summary>
    public interface ISwitchChannel
    {
        string Name { get; }
        double Frequency { get; }
        double Bandwidth { get; }
        double MaximumSwitchingAmplitude { get; }
        double Impedence { get; }
        bool IsConfigurationChannel { get; set; }
        bool IsSourceChannel { get; set; }
        int SettlingTime { get; }
    }
}
