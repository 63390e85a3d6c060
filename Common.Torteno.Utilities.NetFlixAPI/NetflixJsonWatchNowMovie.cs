namespace Common.Torteno.Utilities.NetFlixAPI {
    /// <summary>
    /// Represents one movie of the watch-now player page and its streams.
    /// </summary>
    public struct NetflixJsonWatchNowMovie {
        /// <summary>
        /// Arrives as a string and is converted in GetMovieStreams.
        /// </summary>
        public string id;
        public NetflixJsonWatchNowStream[] streams;
    }
}
