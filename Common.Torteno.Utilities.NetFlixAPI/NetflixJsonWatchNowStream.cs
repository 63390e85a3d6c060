namespace Common.Torteno.Utilities.NetFlixAPI {
    /// <summary>
    /// Represents one stream of a movie on the watch-now player page.
    /// </summary>
    public struct NetflixJsonWatchNowStream {
        public string url;
        public int bitrate;
        public long dlid;
        public int requiredBandwidth;
    }
}
