/*
 * Holds one track's talker, callsign, color, number and enabled flag; GetLogString joins their
 * two-digit codes, talker first.
 */
namespace Stimuli.SpatialRelease
{
    public struct SpatialReleaseTrackInfo
    {
        public Callsign callsign;
        public SelectionNumber number;
        public SelectionColor color;
        public Talker talker;
        public bool enabled;

        public string GetLogString()
        {
            return talker.ToLogName() + callsign.ToFilename() + color.ToFilename() + number.ToFilename();
        }
    }
}
