namespace Common.Torteno.Utilities.NetFlixAPI {
    /// <summary>
    /// Represents one watch-now entry of a title: the title itself, or one entry of a series.
    /// </summary>
    public class MoviePlaylist {
        protected long id;
        protected string title = "";
        protected int length;
        protected string al = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="MoviePlaylist"/> class.
        /// </summary>
        /// <param name="id">The ID of the entry.</param>
        /// <param name="title">The title of the entry.</param>
        /// <param name="length">The length of the entry in minutes; zero when the page gives none.</param>
        /// <param name="al">The al value of the entry.</param>
        public MoviePlaylist( long id, string title, int length, string al ) {
            this.id = id;
            this.title = title;
            this.length = length;
            this.al = al;
        }

        #region Properties

        /// <summary>
        /// Gets the ID of the entry.
        /// </summary>
        public long ID {
            get { return id; }
        }

        /// <summary>
        /// Gets the title of the entry.
        /// </summary>
        public string Title {
            get { return title; }
        }

        /// <summary>
        /// Gets the length of the entry in minutes.
        /// </summary>
        public int Length {
            get { return length; }
        }

        /// <summary>
        /// Gets the al value of the entry.
        /// </summary>
        public string Al {
            get { return al; }
        }

        #endregion
    }
}
