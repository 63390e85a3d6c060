namespace Common.Torteno.Utilities.NetFlixAPI {
    /// <summary>
    /// Represents the WNPlaylistMovies object of the watch-now player page.
    /// </summary>
    public struct NetflixJsonWatchNowMovieList {
        public NetflixJsonWatchNowMovie[] movies;
    }
}
