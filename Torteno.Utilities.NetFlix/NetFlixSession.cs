using System;
using System.Collections.Generic;
using System.Web;
using Torteno.Utilities.Xml;
using System.Text.RegularExpressions;
using System.Xml;
using System.Net;

namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents an authenticated Netflix session.
    /// </summary>
    public class NetFlixSession : IDisposable
    {
        /// <summary>
        /// Returning false from the callback ends a search early, and the movie it was given is not
        /// added to the results.
        /// </summary>
        public delegate bool MovieProcessCallback(object context, Movie movieData);

        protected CookieCollection cookies;
        protected string rssID = "";

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NetFlixSession"/> class.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        public NetFlixSession(string email, string password)
        {
            //Construct the POST dictionary
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("email", email);
            postData.Add("password1", password);
            postData.Add("movieid", "");
            postData.Add("trkid", "");
            postData.Add("SubmitButton", "Click Here to Continue");
            postData.Add("RememberMe", "True");
            postData.Add("nextpage", "http://www.netflix.com/");

            //Get the session's cookies on the GET
            HttpWebResponse response = WebRequestUtilities.MakeHttpGetRequest("http://www.netflix.com/Login");
            // The cookies from the login page GET are sent with the POST, and the cookies from the
            // POST are merged into the same collection for every later request.
            cookies = response.Cookies;
            response.Close();

            //Login and make note of the cookies on the POST
            response = WebRequestUtilities.MakeHttpPostRequest("https://www.netflix.com/Login", postData, cookies);
            cookies.Add(response.Cookies);
            response.Close();

            //Check to see if the login succeeded by pinging for login-only resources
            string text = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/MemberHome", cookies);

            // Success is judged only by finding this exact account link in the member home page
            // markup, so any change to that markup makes every login throw.
            if (!text.Contains("<a href=\"http://www.netflix.com/YourAccount\">Your Account</a>"))
                throw new LoginFailedException(email);

            //Load the RSS ID
            text = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/RSSFeeds", cookies);
            // If the feeds page has no queue feed link the match fails and rssID becomes empty, so
            // the member feed methods then request URLs with an empty id.
            Match match = Regex.Match(text, @"""http://rss\.netflix\.com/QueueRSS\?id=(?<rssID>.+?)""");
            rssID = match.Groups["rssID"].Value;
        }

        #endregion

        #region Queue Methods

        /// <summary>
        /// Gets a movie queue with movie titles.
        /// </summary>
        public Dictionary<long, Movie> GetQueue()
        {
            return GetMoviesFromRss("http://rss.netflix.com/QueueRSS?id=" + rssID);
        }

        /// <summary>
        /// Gets the movies at home.
        /// </summary>
        public Dictionary<long, Movie> GetMoviesAtHome()
        {
            return GetMoviesFromRss("http://rss.netflix.com/AtHomeRSS?id=" + rssID);
        }

        /// <summary>
        /// Gets the recommended movies.
        /// </summary>
        public Dictionary<long, Movie> GetRecommendations()
        {
            return GetMoviesFromRss("http://rss.netflix.com/RecommendationsRSS?id=" + rssID);
        }

        /// <summary>
        /// Gets the movies that were recently shipped.
        /// </summary>
        public Dictionary<long, Movie> GetRecentlyShippedMovies()
        {
            // Shipped and received movies come from the same tracking feed; only the title prefix
            // matched decides which items are kept.
            return GetMoviesFromRss("http://rss.netflix.com/TrackingRSS?id=" + rssID, @"^Shipped: (?<title>.+)");
        }

        /// <summary>
        /// Gets movies that were recently received.
        /// </summary>
        public Dictionary<long, Movie> GetRecentlyReceivedMovies()
        {
            return GetMoviesFromRss("http://rss.netflix.com/TrackingRSS?id=" + rssID, @"^Received: (?<title>.+)");
        }

        /// <summary>
        /// Gets the new releases.
        /// </summary>
        public Dictionary<long, Movie> GetNewReleases()
        {
            return GetMoviesFromRss("http://rss.netflix.com/NewReleasesRSS");
        }

        /// <summary>
        /// Gets the top 100 movies.
        /// </summary>
        public Dictionary<long, Movie> GetTop100()
        {
            return GetMoviesFromRss("http://rss.netflix.com/Top100RSS");
        }

        /// <summary>
        /// Gets a movie by ID.
        /// </summary>
        /// <param name="movieID">The ID of the movie.</param>
        public Movie GetMovie(long movieID)
        {
            JsonMovieDetails details = (JsonMovieDetails)WebRequestUtilities.MakeJsonGetRequest("http://www.netflix.com/JSON/BobData?linkCtr=BOX&movieid=" + movieID.ToString(), typeof(JsonMovieDetails), cookies);
            return new Movie(movieID, details.title);
        }

        /// <summary>
        /// Finds the movies.
        /// </summary>
        /// <param name="searchTerms">The search terms.</param>
        public Dictionary<long, Movie> FindMovies(string searchTerms)
        {
            return FindMovies(searchTerms, null, null);
        }

        /// <summary>
        /// Finds the movies.
        /// </summary>
        /// <param name="searchTerms">The search terms.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="context">The context.</param>
        public Dictionary<long, Movie> FindMovies(string searchTerms, MovieProcessCallback callback, object context)
        {
            //Get a listing of all of the movies that match the terms
            string text = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/Search?v1=" + HttpUtility.UrlEncode(searchTerms) + "&type=title&row=0&dtl=1", cookies);

            Dictionary<long, Movie> matches = new Dictionary<long, Movie>();

            // The search page can link one movie several times; only the first link is kept, and
            // each new id costs a separate details request through GetMovie.
            foreach (Match match in Regex.Matches(text, @"<a href=""http://www.netflix.com/Movie/(.+?)/(?<movieID>\d+)"))
            {
                long movieID = Convert.ToInt64(match.Groups["movieID"].Value);

                if (!matches.ContainsKey(movieID))
                {
                    Movie movie = GetMovie(movieID);

                    if (callback != null)
                    {
                        if (!callback(context, movie))
                            return matches;
                    }

                    matches.Add(movieID, movie);
                }
            }

            return matches;
        }

        /// <summary>
        /// Finds watchable movies.
        /// </summary>
        /// <param name="searchTerms">The search terms.</param>
        public Dictionary<long, Movie> FindWatchableMovies(string searchTerms)
        {
            string text = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/WatchNowSearch?v1=" + HttpUtility.UrlEncode(searchTerms), cookies);

            Dictionary<long, Movie> matches = new Dictionary<long, Movie>();

            // A movie id that appears twice on the page keeps the title of its first link.
            foreach (Match match in Regex.Matches(text, @"<a href=""http://www.netflix.com/WatchNowMovie\?movieid=(?<movieID>\d+)(.+?)"">(?<title>[^<]{1}.+?)</a>"))
                if (!matches.ContainsKey(Convert.ToInt64(match.Groups["movieID"].Value)))
                    matches.Add(Convert.ToInt64(match.Groups["movieID"].Value), new Movie(Convert.ToInt64(match.Groups["movieID"].Value), HttpUtility.HtmlDecode(match.Groups["title"].Value)));

            return matches;
        }
        #endregion

        #region Genre Methods

        /// <summary>
        /// Gets the genres.
        /// </summary>
        public List<Genre> GetGenres()
        {
            string text = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/AllGenres");

            List<Genre> genres = new List<Genre>();

            foreach (Match match in Regex.Matches(text, @"<a href='http://www.netflix.com/(Sub)*Genre\?sgid=(?<genreID>\d+)(&pgid=(?<parentGenreID>\d+))*'>(?<genreName>.+?)</a>"))
            {
                // Subgenre links carry a parent id; top-level genres leave ParentID at its default
                // of zero.
                if (match.Groups["parentGenreID"].Success)
                    genres.Add(new Genre(Convert.ToInt32(match.Groups["genreID"].Value), Convert.ToInt32(match.Groups["parentGenreID"].Value), match.Groups["genreName"].Value));
                else
                    genres.Add(new Genre(Convert.ToInt32(match.Groups["genreID"].Value), match.Groups["genreName"].Value));
            }

            return genres;
        }
        #endregion

        #region Queue Methods

        /// <summary>
        /// Adds the movie to the queue.
        /// </summary>
        /// <param name="movieID">The movie ID.</param>
        public void AddToQueue(long movieID)
        {
            // The first response is not checked; only the result code of the confirmation request
            // decides whether a QueueException is thrown, with zero meaning success.
            JsonAddToQueueResponse assocResponse =
                (JsonAddToQueueResponse)WebRequestUtilities.MakeJsonGetRequest("http://www.netflix.com/JSON/AddToQueue?movieid=" + movieID.ToString(),
                                                                       typeof(JsonAddToQueueResponse), cookies);

            JsonAddToQueueResponse queueResponse =
                (JsonAddToQueueResponse)WebRequestUtilities.MakeJsonGetRequest("http://www.netflix.com/JSON/QueueAddConfirmation?result=0&hdw=false&duppk=&brw=false&movieid=" +
                                                                        movieID.ToString(), typeof(JsonAddToQueueResponse), cookies);

            if (queueResponse.movieAdded.resultCode != 0)
                throw new QueueException(queueResponse.movieAdded.resultCode);
        }

        /// <summary>
        /// Changes the position of the movie in the queue.
        /// </summary>
        /// <param name="movieID">The movie ID.</param>
        /// <param name="newPosition">The new position in the queue of the movie.</param>
        public void ReorderQueue(long movieID, int newPosition)
        {
            JsonQueueReorderResponse response =
                (JsonQueueReorderResponse)WebRequestUtilities.MakeJsonGetRequest("http://www.netflix.com/QueueReorder?movieid=" + movieID.ToString() + "&pos=" +
                                                                    newPosition.ToString(), typeof(JsonQueueReorderResponse), cookies);

            if (!response.result)
                throw new QueueException("Unable to reorder the queue.");
        }

        /// <summary>
        /// Deletes the movie from the queue.
        /// </summary>
        /// <param name="movieID">The movie ID.</param>
        public void DeleteFromQueue(long movieID)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("updateQueueBtn", "updateQueueBtn");
            // The form field name is "R" followed by the movie id, for example "R12345" for movie
            // 12345; the response is not checked, so a failed removal raises no error.
            postData.Add("R" + movieID.ToString(), "on");

            WebRequestUtilities.MakeHttpPostRequestTextOnly("http://www.netflix.com/Queue", postData, cookies);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the movies from RSS.
        /// </summary>
        /// <param name="rssURL">The RSS URL.</param>
        protected Dictionary<long, Movie> GetMoviesFromRss(string rssURL)
        {
            // The optional leading number and dash, as in "3- Title", are left out of the title
            // group.
            return GetMoviesFromRss(rssURL, @"(\d+\- )?(?<title>.+)");
        }

        /// <summary>
        /// Gets the movies from RSS.
        /// </summary>
        /// <param name="rssURL">The RSS URL.</param>
        /// <param name="matchRegex">The match regex.</param>
        protected Dictionary<long, Movie> GetMoviesFromRss(string rssURL, string matchRegex)
        {
            //Get the queue RSS
            string xml = WebRequestUtilities.MakeHttpGetRequestTextOnly(rssURL);

            //Process it
            XmlDocument document = new XmlDocument();
            // Setting the resolver to null stops the loaded feed from fetching external DTDs or
            // entities.
            document.XmlResolver = null;
            Dictionary<long, Movie> movies = new Dictionary<long, Movie>();

            document.LoadXml(xml);

            XmlNodeList items = document.SelectNodes("/rss/channel/item");

            foreach (XmlNode item in items)
            {
                // An item whose title does not match the pattern gives an empty title and is
                // skipped; a matching item whose link lacks a numeric id makes Convert.ToInt64
                // throw.
                string itemTitle = Regex.Match(item.SelectSingleNode("title").InnerText, matchRegex).Groups["title"].Value;

                if (!string.IsNullOrEmpty(itemTitle))
                {
                    long movieID = Convert.ToInt64(Regex.Match(item.SelectSingleNode("link").InnerText, @"http://www.netflix.com/Movie/.+?/(?<id>\d+)").Groups["id"].Value);
                    // A movie id repeated in the feed keeps its first item.
                    if (!movies.ContainsKey(movieID))
                        movies.Add(movieID, new Movie(movieID, itemTitle));
                }
            }

            return movies;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            //Close the NetFlix session to the server
            WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/LogoutPage", cookies);
        }
        #endregion
    }
}
