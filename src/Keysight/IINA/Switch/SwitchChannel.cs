/*
 * Describes one named port of a switch fabric with fixed default ratings, where only the source
 * and configuration flags can change after construction. Two channels are equal whenever their
 * names match, and the hash code follows the name so that equality and hashing agree.
 */
using Keysight.IINA.mmWave;

namespace Keysight.IINA.Switch
{
    class SwitchChannel : ISwitchChannel
    {
        public SwitchChannel(string name, bool isSourceChannel)
        {
            Name = name;
            IsSourceChannel = isSourceChannel;
            Bandwidth = double.MaxValue;
            Frequency = 20e9;
            Impedence = 50.0;
            IsConfigurationChannel = false;
            MaximumSwitchingAmplitude = 33; // 33dBm
            SettlingTime = 3; // 3ms
        }

        /// <summary>
        /// Every other property is ignored, so a real, non-empty-named channel never equals the
        /// empty-named placeholder endpoints that the switch paths start from.
        /// </summary>
        public override bool Equals(object that)
        {
            var ch = that as SwitchChannel;
            return ch != null && Name == ch.Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public string Name { get; }
        public double Frequency { get; }
        public double Bandwidth { get; }
        public double MaximumSwitchingAmplitude { get; }
        public double Impedence { get; }
        public bool IsConfigurationChannel { get; set; }
        public bool IsSourceChannel { get; set; }
        public int SettlingTime { get; }
    }
}
