namespace Common.Torteno.Utilities.NetFlixAPI {
    /// <summary>
    /// Represents one stream of a watch-now title, as the player page lists it.
    /// </summary>
    public class MoviesPlaylistStream {
        protected string url = "";
        protected int bitrate;
        protected long dlid;
        protected int requiredBandwidth;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoviesPlaylistStream"/> class.
        /// </summary>
        /// <param name="url">The URL of the stream.</param>
        /// <param name="bitrate">The bitrate of the stream.</param>
        /// <param name="dlid">The download ID of the stream.</param>
        /// <param name="requiredBandwidth">The bandwidth the stream needs.</param>
        public MoviesPlaylistStream( string url, int bitrate, long dlid, int requiredBandwidth ) {
            this.url = url;
            this.bitrate = bitrate;
            this.dlid = dlid;
            this.requiredBandwidth = requiredBandwidth;
        }

        #region Properties

        /// <summary>
        /// Gets the URL of the stream.
        /// </summary>
        public string Url {
            get { return url; }
        }

        /// <summary>
        /// Gets the bitrate of the stream.
        /// </summary>
        public int Bitrate {
            get { return bitrate; }
        }

        /// <summary>
        /// Gets the download ID of the stream.
        /// </summary>
        public long Dlid {
            get { return dlid; }
        }

        /// <summary>
        /// Gets the bandwidth the stream needs.
        /// </summary>
        public int RequiredBandwidth {
            get { return requiredBandwidth; }
        }

        #endregion
    }
}
