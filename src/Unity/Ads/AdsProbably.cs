/*
 * Holds one ad channel with its priority and the config version it came from.
 */
namespace Unity.Ads {
    public class AdsProbably {
        public string Version;
        public AdsChannel Channel;
        public int Priority;

        public override string ToString() {
            return string.Format("[{0} {{{1}}}]", Channel, Priority);
        }
    }
}
