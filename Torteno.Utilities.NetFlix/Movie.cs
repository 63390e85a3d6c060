using System;
using Torteno.Utilities.Xml;
using System.Text.RegularExpressions;

namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents a movie in the Netflix database.
    /// </summary>
    public class Movie
    {
        protected long id;
        protected long parentID;
        protected string title = "";
        protected string url = "";
        protected MovieDetails details;
        protected Random randomNumber = new Random();

        /// <summary>
        /// Initializes a new instance of the <see cref="Movie"/> class.
        /// </summary>
        /// <param name="id">The ID of the movie.</param>
        /// <param name="title">The title of the movie.</param>
        public Movie(long id, string title)
        {
            this.id = id;
            this.parentID = id;
            this.title = title;

            string titleForUrl = title;
            // Worked example: "Lost (4-Disc Series)" drops the suffix, then every run of
            // characters other than letters, digits, dash and underscore becomes one space, giving
            // "Lost" and the URL ".../Movies/Lost/" plus the id.
            titleForUrl = Regex.Replace(titleForUrl, @" \(\d-Disc Series\)$", "");
            titleForUrl = Regex.Replace(titleForUrl, @"([^a-zA-Z0-9\-_])+", " ");
            titleForUrl = titleForUrl.Trim();
            titleForUrl = titleForUrl.Replace(' ', '_');
            url = "http://www.netflix.com/Movies/" + titleForUrl + "/" + id.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Movie"/> class from its details.
        /// </summary>
        /// <param name="details">The details; a parent ID in them becomes the movie's ParentID.</param>
        public Movie(JsonMovieDetails details)
            : this(Convert.ToInt64(details.id), details.title)
        {
            if (!string.IsNullOrEmpty(details.parentID))
                parentID = Convert.ToInt64(details.parentID);
        }

        #region Properties

        /// <summary>
        /// Gets the ID for the movie.
        /// </summary>
        public long ID
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the ID of the title that the movie belongs to; its own ID unless it is an entry of a series.
        /// </summary>
        public long ParentID
        {
            get { return parentID; }
        }

        /// <summary>
        /// Gets the title of the movie.
        /// </summary>
        public string Title
        {
            get { return title; }
        }

        /// <summary>
        /// Gets the Url for the movie.
        /// </summary>
        public string Url
        {
            get { return url; }
        }

        /// <summary>
        /// Gets the box art image URL.
        /// </summary>
        public string SmallBoxImageUrl
        {
            // Next(0, 9) excludes its upper bound, so the host number is 0 to 8 and each read of
            // this property can return a different host for the same image.
            get { return string.Format("http://cdn-{0}.nflximg.com/us/boxshots/small/{1}.jpg", randomNumber.Next(0, 9), id); }            
        }

        /// <summary>
        /// Gets the large box art image URL.
        /// </summary>
        public string LargeBoxImageUrl
        {
            get { return string.Format("http://cdn-{0}.nflximg.com/us/boxshots/large/{1}.jpg", randomNumber.Next(0, 9), id); }
        }

        /// <summary>
        /// Loads the details about the movie.
        /// </summary>
        public MovieDetails Details
        {
            get
            {
                // Details are fetched on first access only and then cached, and this request sends
                // no session cookies, unlike GetMovie.
                if (details == null)
                {
                    JsonMovieDetails jsonDetails = (JsonMovieDetails)WebRequestUtilities.MakeJsonGetRequest("http://www.netflix.com/JSON/BobData?linkCtr=BOX&movieid=" + id.ToString(), typeof(JsonMovieDetails));
                    details = new MovieDetails(jsonDetails);
                }

                return details;
            }
        }

        #endregion
    }
}
