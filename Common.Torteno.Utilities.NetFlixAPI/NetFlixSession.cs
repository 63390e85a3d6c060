/*
 * Logs in to a movie website by posting its sign-in form, then keeps the returned cookies and a
 * per-account feed id for every later request. Query methods fetch RSS feeds, HTML search or
 * browse pages, or JSON endpoints, pull movie ids out with regular expressions, and turn each id
 * into a Movie through GetMovie, which checks a static cache before asking the JSON details
 * endpoint. Most list methods take an optional callback that runs once per new movie; returning
 * false stops the scan and returns what was gathered so far. Queue-changing methods set static
 * dirty flags so the next read of MovieQueueList or InstantQueueList fetches again. The
 * constructor has to finish first, because it sets the cookies and feed id that the other calls
 * send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Xml;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Torteno.Utilities;
using Torteno.Utilities.NetFlix;

namespace Common.Torteno.Utilities.NetFlixAPI {
	/// <summary>
	/// One instance holds one logged-in cookie set; Dispose sends a logout request with those
	/// cookies, while the static caches below outlive it.
	/// </summary>
	public class NetFlixSession : IDisposable {
        /// <summary>
        /// Filled from the login page response, then extended with the cookies from the login post;
        /// passed to every authenticated request after that.
        /// </summary>
        protected CookieCollection cookies;

        // Session Specific Caches
        static Hashtable movieCache = null;
        /// <summary>
        /// This cache and the ones around it are static, so every NetFlixSession in the process
        /// shares them, whichever account it logged in with; the two Hashtables are created lazily
        /// by their properties.
        /// </summary>
        static Hashtable playlistsCache = null;
        static List<Genre> genreList = null;
        static Dictionary<long, Movie> movieQueueList = null;
        /// <summary>
        /// Starts true so the first MovieQueueList read fetches; AddToQueue, ReorderQueue and
        /// DeleteFromQueue set it back to true.
        /// </summary>
        static bool movieQueueDirty = true;
        static Dictionary<long, Movie> instantQueueList = null;
        /// <summary>
        /// Starts true; AddToInstantQueue and DeleteFromInstantQueue set it back to true so
        /// InstantQueueList refetches.
        /// </summary>
        static bool instantQueueDirty = true;

        /// <summary>
        /// Set once in the constructor from the feeds page and appended to every per-account feed
        /// address; if the pattern finds no match, Groups returns an empty value and the feed
        /// addresses end with a bare "id=".
        /// </summary>
        protected string rssID = "";

        /// <summary>
        /// List methods call this once for each movie they are about to add; returning false makes
        /// them return the movies gathered so far, without the one just passed in.
        /// </summary>
        public delegate bool MovieProcessCallback( object context, Movie movieData );

        /// <summary>
        /// Makes its requests in order: home page check, login page GET for session cookies, form
        /// POST, member home to confirm the login, then the feeds page for the feed id; afterwards
        /// it fills the genre and queue caches, which means more requests.
        /// </summary>
        public NetFlixSession( string email, string password, bool rememberme ) {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            string startpage = null;

            // Try to get the page
            try {
                // Any exception from this first fetch is turned into a null page, so a network
                // failure and an empty reply both end in the same ArgumentException below.
                startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com");
            }
            catch( Exception )  {
                startpage = null;
            }

            // If we got a null return, its because the server is screwed up
            if( startpage == null ) {
                // Unknown Start Page Issue
                throw new ArgumentException("Unknown Error Accessing Website");            
            }

            // Check for Maintenance Mode
            if (startpage.ToLower().Contains("scheduled maintenance")) {
                // Scheduled maintenance
                throw new ArgumentException("Scheduled Maintenance on the Netflix server");
            }
            // As with the maintenance check, the page is lowercased first so the match ignores
            // case; either outage message stops construction before the credentials are sent.
            if (startpage.ToLower().Contains("temporarily unavailable")) {
                // Site temporarily unavailable
                throw new ArgumentException("The Netflix web site is temporarily unavailable");
            }

            // Form Post [val] for SignIn
            postData.Add("email", email);
            // These keys are the form field names the login post sends; movieid and trkid go out
            // empty and nextpage and SubmitButton carry fixed values.
            postData.Add("password1", password);
            postData.Add("movieid", "");
            postData.Add("trkid", "");
            postData.Add("SubmitButton", "Click Here to Continue");
            // The flag is sent as the text True or False, not as a bool.
            postData.Add("RememberMe", rememberme ? "True" : "False" );
            postData.Add("nextpage", "http://www.netflix.com/");

            // Grab the session cookies
            HttpWebResponse response = WebRequestUtilities.MakeHttpGetRequest("http://www.netflix.com/Login");
            // The GET must come before the POST: its cookies go along with the login post, and the
            // post's cookies are then added to the same collection.
            cookies = response.Cookies;
            response.Close();

            // Put in the login
            response = WebRequestUtilities.MakeHttpPostRequest("https://www.netflix.com/Login", postData, cookies);
            // Append the cookies
            cookies.Add(response.Cookies);
            response.Close();

            // Check for a login failure
            startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/MemberHome", cookies);
            // Success is judged only by whether the member home page contains this exact account
            // link markup; if that markup changes, even a correct login raises
            // LoginFailedException.
            if (!startpage.Contains("<a href=\"http://www.netflix.com/YourAccount\">Your Account</a>")) {
                throw new LoginFailedException( email );
            }

            // Grab the RSS ID
            startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/RSSFeeds", cookies);
            // Non-greedy capture of the text after "id=" up to the closing quote of the first
            // queue feed link; later links on the page are ignored.
            rssID = Regex.Match(startpage, "\"http://rss\\.netflix\\.com/QueueRSS\\?id=(?<rssID>.+?)\"").Groups["rssID"].Value;

            // Reading these properties fills the static caches now: the genre page is fetched only
            // if no genres are cached yet, and each queue is fetched when its list is null or its
            // dirty flag is set, with a GetMovie call for every movie found.
            genreList = this.GenreList;
            movieQueueList = this.MovieQueueList;
            instantQueueList = this.InstantQueueList;
        }

        /// <summary>
        /// Every cache read and write goes through this property, so the static field is created
        /// before first use and never read while null.
        /// </summary>
        public Hashtable MovieCache {
            get {
                if (movieCache == null ) {
                    movieCache = new Hashtable();
                }

                return movieCache;
            }
        }

        /// <summary>
        /// Created on first access, in the same way as MovieCache; GetMoviePlayLists and
        /// AddPlaylistsToCache use it.
        /// </summary>
        public Hashtable PlaylistsCache {
            get {
                if (playlistsCache == null) {
                    playlistsCache = new Hashtable();
                }

                return playlistsCache;
            }
        }

        /// <summary>
        /// Fetched once per process and then reused; nothing in this class clears or refreshes it.
        /// </summary>
        public List<Genre> GenreList {
            get {
                if( genreList == null ) {
                    genreList = GetGenres();
                }

                return genreList;
            }
        }

        public Dictionary<long, Movie> MovieQueueList {
            get {                
                // Refetches when the shared list is missing or a queue edit set the flag;
                // otherwise it returns the cached dictionary itself, so a caller that changes it
                // changes the cache.
                if (movieQueueList == null || movieQueueDirty) {
                    movieQueueList = GetQueue();
                    movieQueueDirty = false;
                }

                return movieQueueList;
            }
        }

        public Dictionary<long, Movie> InstantQueueList {
            get {
                // Same refresh rule as MovieQueueList, driven by the instant-queue flag.
                if (instantQueueList == null || instantQueueDirty) {
                    instantQueueList = GetInstantQueue();
                    instantQueueDirty = false;
                }

                return instantQueueList;
            }
        }

		/* Query-methods ------------------------------------------------------------- */
        public Dictionary<long, Movie> GetQueue() {
            // Per-account feeds append the rssID captured at login; each overload here only picks
            // a feed address and forwards to GetMoviesFromRss with the default title pattern.
            return GetMoviesFromRss("http://rss.netflix.com/QueueRSS?id=" + rssID);
        }

        public Dictionary<long, Movie> GetQueue(MovieProcessCallback callback, object context) {
            return GetMoviesFromRss("http://rss.netflix.com/QueueRSS?id=" + rssID, callback, context );
        }

        /// <summary>
        /// With onlyWatchNow set, a movie is dropped when GetMoviePlayLists returns null for its
        /// ParentID.
        /// </summary>
        public Dictionary<long, Movie> GetQueue(MovieProcessCallback callback, object context, bool onlyWatchNow) {
            return GetMoviesFromRss("http://rss.netflix.com/QueueRSS?id=" + rssID, callback, context, onlyWatchNow);
        }

        public Dictionary<long, Movie> GetInstantQueue() {
            // Scrapes the queue page instead of a feed, with no page parameter, so only that
            // single page is read.
            return FindInstantQueueMoviesUsingURL("http://www.netflix.com/Queue?inqt=wn");
        }

        public Dictionary<long, Movie> GetInstantQueue( MovieProcessCallback callback, object context ) {
            return FindInstantQueueMoviesUsingURL("http://www.netflix.com/Queue?inqt=wn", null, callback, context);
        }

        public Dictionary<long, Movie> GetMoviesAtHome() {
            return GetMoviesFromRss("http://rss.netflix.com/AtHomeRSS?id=" + rssID);
        }

        public Dictionary<long, Movie> GetMoviesAtHome(MovieProcessCallback callback, object context) {
            return GetMoviesFromRss("http://rss.netflix.com/AtHomeRSS?id=" + rssID, callback, context);
        }

        public Dictionary<long, Movie> GetRecommendations() {
            return GetMoviesFromRss("http://rss.netflix.com/RecommendationsRSS?id=" + rssID);
        }

        public Dictionary<long, Movie> GetRecommendations(MovieProcessCallback callback, object context) {
            return GetMoviesFromRss("http://rss.netflix.com/RecommendationsRSS?id=" + rssID, callback, context);
        }

        public Dictionary<long, Movie> GetRecentlyShippedMovies() {
            // The tracking feed holds several kinds of item; this pattern keeps only titles
            // starting with "Shipped: ", and any other item gives an empty title and is skipped.
            return GetMoviesFromRss("http://rss.netflix.com/TrackingRSS?id=" + rssID, "^Shipped: (?<title>.+)");
        }

        public Dictionary<long, Movie> GetRecentlyShippedMovies(MovieProcessCallback callback, object context) {
            return GetMoviesFromRss("http://rss.netflix.com/TrackingRSS?id=" + rssID, "^Shipped: (?<title>.+)", callback, context, false );
        }

        public Dictionary<long, Movie> GetRecentlyReceivedMovies() {
            // Same tracking feed as above; only items whose title starts with "Received: " are
            // kept.
            return GetMoviesFromRss("http://rss.netflix.com/TrackingRSS?id=" + rssID, "^Received: (?<title>.+)");
        }

        public Dictionary<long, Movie> GetRecentlyReceivedMovies(MovieProcessCallback callback, object context) {
            return GetMoviesFromRss("http://rss.netflix.com/TrackingRSS?id=" + rssID, "^Received: (?<title>.+)", callback, context, false);
        }

        public Dictionary<long, Movie> GetNewReleases() {
            // Public feeds need no account id, so these work without rssID.
            return GetMoviesFromRss("http://rss.netflix.com/NewReleasesRSS");
        }

        public Dictionary<long, Movie> GetNewReleases(MovieProcessCallback callback, object context) {
            return GetMoviesFromRss("http://rss.netflix.com/NewReleasesRSS", callback, context);
        }

        public Dictionary<long, Movie> GetTop100() {
            return GetMoviesFromRss("http://rss.netflix.com/Top100RSS");
        }

        public Dictionary<long, Movie> GetTop100(MovieProcessCallback callback, object context) {
            return GetMoviesFromRss("http://rss.netflix.com/Top100RSS", callback, context);
        }

        public Dictionary<long, Movie> GetTop25(int gid) {
            // gid goes into the query string as given; the code does not check it against
            // GenreList.
            return GetMoviesFromRss("http://rss.netflix.com/Top25RSS?gid=" + gid.ToString());
        }

        public Dictionary<long, Movie> GetTop25(int gid, MovieProcessCallback callback, object context ) {
            return GetMoviesFromRss("http://rss.netflix.com/Top25RSS?gid=" + gid.ToString(), callback, context );
        }

        /// <summary>
        /// Returns the cached Movie if present; otherwise fetches JSON details, and when the
        /// reply's id differs from movieID it renames the entry from that parent's playlists. Any
        /// failure gives null, which AddMovieToCache does not store, so the same id is tried again
        /// on the next call.
        /// </summary>
        public Movie GetMovie(long movieID) {
            // Check the cache first
            if (MovieCache.ContainsKey(movieID)) {
                return (Movie)MovieCache[movieID];
            }
            Movie data = null;
            try {
                JsonMovieDetails movieData = GetJsonDetails(movieID);
                // A reply id that differs from movieID is taken to mean movieID is one entry of a
                // playlist under that parent id.
                long parentID = Convert.ToInt64(movieData.id);
                
                // If it's a playlist, then we need to alter it
                if (movieID != parentID) {
                    MoviePlaylist[] playlists = this.GetMoviePlayLists(parentID);
                    // If the parent has no playlists or none matches movieID, movieData stays as
                    // the reply gave it.
                    if (playlists != null) {
                        foreach (MoviePlaylist playlist in playlists) {
                            if (movieID == playlist.ID) {
                                // Example: asking for 200 when the reply says id 100 and playlist
                                // entry 200 is titled "Part 2" gives parentID 100, id 200 and
                                // title "Title, Part 2".
                                movieData.parentID = movieData.id;
                                movieData.id = movieID.ToString();
                                movieData.title = movieData.title + ", " + playlist.Title;
                                break;
                            }
                        }
                    }
                }

                    data = new Movie(movieData);
                }
            catch( Exception ) {
                data = null;
            }

            // Add the movie to the cache
            return AddMovieToCache(data);
        }

        /// <summary>
        /// Loads the page at movie.Url and takes the first quoted value after "bl: "; it returns an
        /// empty string when there is no such value, and null on any error, including GetMovie
        /// returning null.
        /// </summary>
        public string GetMoviePreview(long movieID) {
            string url = null;
            
            try {
                // I need the parentID: search results return parentID, queue results return movieID=parentID
                Movie movie = GetMovie(movieID);
                string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly(movie.Url, cookies);

                Match m = Regex.Match(startpage, "bl: \\\"(?<previewURL>.+?)\\\"");
                url = m.Groups["previewURL"].Value;
            } catch( Exception ) {
                url = null;
            }
            return url;
        }

        /// <summary>
        /// Finds the JavaScript assignment on the player page, cuts out the rest of that line,
        /// deserializes it, and copies the streams of the entry whose id equals movieID. It returns
        /// null on any error, when the marker is missing, when no entry matches, or when the
        /// matching entry has no streams.
        /// </summary>
        public MoviesPlaylistStream[] GetMovieStreams(long movieID) {
            MoviesPlaylistStream[] data = null;
            try {
                string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/WatchNowPlayer?movieid=" + movieID.ToString(), cookies);

                string startText = "var WNPlaylistMovies = ";
                int startIndex = startpage.IndexOf(startText);
                // Only a positive index goes on, so a missing marker (-1) leaves data null.
                if (startIndex > 0) {
                startIndex += startText.Length;
                    int endIndex = startpage.IndexOf('\n', startIndex);
                    // Length is endIndex - startIndex - 1, which drops the last character before
                    // the newline; with a start of 30 and a newline at 50 it takes 19 characters.
                    // With no newline at all, IndexOf gives -1, Substring throws, and the method
                    // returns null.
                    startpage = startpage.Substring(startIndex, endIndex - startIndex - 1);

                    NetflixJsonWatchNowMovieList movieJsonList = (NetflixJsonWatchNowMovieList)JavaScriptConvert.DeserializeObject(startpage, typeof(NetflixJsonWatchNowMovieList));

                    foreach (NetflixJsonWatchNowMovie movieEntry in movieJsonList.movies) {
                        if (Convert.ToInt64(movieEntry.id) == movieID) {
                            // An entry with an empty stream array ends the search and leaves data
                            // null.
                            if (movieEntry.streams.Length <= 0) {
                                break;
                            }
                            data = new MoviesPlaylistStream[movieEntry.streams.Length];

                            int i = 0;
                            foreach (NetflixJsonWatchNowStream stream in movieEntry.streams ) {
                                // i tracks the array slot, since foreach gives no index; fields
                                // are copied in the order the JSON lists them.
                                data[i] = new MoviesPlaylistStream(stream.url, stream.bitrate, stream.dlid, stream.requiredBandwidth);
                                i++;
                            }
                            break;
                        }
                    }
                }
            }
            catch( Exception ) {
                data = null;
            }

            return data; // Just return null on error
        }

        /// <summary>
        /// Same as calling the overload with refresh false, so a cached list is returned without a
        /// request.
        /// </summary>
        public MoviePlaylist[] GetMoviePlayLists(long movieID) {
            return GetMoviePlayLists(movieID, false);
        }

        /// <summary>
        /// Tries the multi-entry list pattern first, which gives id, length and title for each
        /// entry; if that finds nothing, it falls back to the single-title pattern, which gives
        /// title and id with length 0. Null results, from no match or an error, are never cached,
        /// so those ids are fetched again each time.
        /// </summary>
        public MoviePlaylist[] GetMoviePlayLists(long movieID, bool refresh) {
            // refresh skips the cache read, but the fresh non-null result still replaces the
            // cached entry.
            if (!refresh && PlaylistsCache.ContainsKey(movieID)) {
                return (MoviePlaylist[]) PlaylistsCache[movieID];
            }

            MoviePlaylist[] movies = null;
            try {
                string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/WatchNowMovie/" + movieID.ToString(), cookies);
                Regex r = new Regex("class=\"movie seriesMember seriesMemberShowLength\"[ ]*>[^/]*<[^/]*http://www.netflix.com/WatchNowPlayer[?]movieid=(?<movieid>[0-9]*).*\n.*Length:[<]/span[>][ ]*(?<length>[0-9]*).*\n.*class=\"title\"[ ]*>(?<title>[^<]*)");
                Regex r2 = new Regex("class=\"title\"[ ]*>\n[ ]*(?<title>[^<]*)[ ]*<[^&]*http://www.netflix.com/WatchNowMovie/(.+?)/(?<movieid>\\d+)"); // Fall back to single movie match
                MatchCollection mc = r.Matches(startpage);
                // Records which pattern matched, because only the list pattern has a length group.
                bool listFormat = true;
                
                if (mc.Count == 0) {
                    mc = r2.Matches(startpage);
                    listFormat = false;
                }

                if (mc.Count > 0) {
                    movies = new MoviePlaylist[mc.Count];

                    int i = 0;
                    foreach (Match m in mc) {
                        // Titles are HTML-decoded, so "&amp;" in the page becomes "&".
                        string title = HttpUtility.HtmlDecode(m.Groups["title"].Value);
                        long id = System.Convert.ToInt64(m.Groups["movieid"].Value);
                        // The length group can match an empty string; Convert then throws, and the
                        // catch returns null for the whole lookup.
                        int length = (listFormat ? (int)System.Convert.ToInt64(m.Groups["length"].Value) : 0);
                        movies[i] = new MoviePlaylist(id, title, length, "");
                        i++;
                    }
                }
            }
            catch (Exception) {
                movies = null;
            }

            return AddPlaylistsToCache(movieID, movies);
        }

        /// <summary>
        /// Returns the first entry of the cached or fetched list, or null when the list is null or
        /// empty.
        /// </summary>
        public MoviePlaylist GetMoviePlayList(long movieID) {
            MoviePlaylist movie = null;
            try{
                MoviePlaylist[] playlists = GetMoviePlayLists(movieID);
                if (playlists != null && playlists.Length > 0) {
                    movie = playlists[0];
                }
            }
            catch (Exception) {
                movie = null;
            }
            
            return movie;
        }

        /// <summary>
        /// Passes null for the callback and context, so every result is gathered.
        /// </summary>
        public Dictionary<long, Movie> FindMovies(string searchTerms) {
            return FindMovies(searchTerms, null, null);
        }

        /// <summary>
        /// Runs a title search and resolves each distinct movie link on the results page through
        /// GetMovie; a failed lookup is still added, with a null value, and the callback receives
        /// that null.
        /// </summary>
        public Dictionary<long, Movie> FindMovies(string searchTerms, MovieProcessCallback callback, object context) {
            // The search terms are URL-encoded, so spaces or "&" in them cannot split the query
            // string.
            string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/Search?v1=" + HttpUtility.UrlEncode(searchTerms) + "&type=title&row=0&dtl=1", cookies);
            Dictionary<long, Movie> movies = new Dictionary<long, Movie>();
            MatchCollection mc = Regex.Matches(startpage, "<a href=\"http://www.netflix.com/Movie/(.+?)/(?<movieID>\\d+)");
            foreach (Match m in mc) {
                long id = Convert.ToInt64(m.Groups["movieID"].Value);
                // Repeated links to the same id are skipped, so each id costs at most one GetMovie
                // call and one callback.
                if (!movies.ContainsKey(id)) {
                    Movie movie = GetMovie(id);
                    if (callback != null && !callback(context, movie)) {
                        return movies; // Update Canceled
                    }
                    movies.Add(id, movie);
                }
            }

            return movies;
        }

		/// <summary>
		/// When page is true, urlFormat needs a {0} placeholder; pages are fetched from 1 with sort
		/// appended. Example: format "p={0}" with sort "&amp;s=t" fetches "p=1&amp;s=t" and goes on
		/// only if that HTML contains "p=2". When page is false, urlFormat is fetched as given,
		/// without formatting and without sort.
		/// </summary>
		public Dictionary<long, Movie> FindMoviesUsingURL( string urlFormat, string sort, bool page, MovieProcessCallback callback, object context ) {
			Dictionary<long, Movie> movies = new Dictionary<long, Movie>();
			if (page) {
				bool hasNextPage = false;
				int startIndex = 1;
				string url = string.Format(urlFormat, startIndex);
				do {
					// A null page passes the outage check and then makes Regex.Matches throw to
					// the caller; nothing here catches it.
					string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly(url + sort, cookies);
					
					// Check for Browse DVDs Not Loading Error
					if (startpage != null && startpage.ToLower().Contains("service is temporarily unavailable")) {
						throw new ArgumentException("Browse DVD Service Temporarily Unavailable");
					}


					MatchCollection mc = Regex.Matches(startpage, "<a href=\"http://www.netflix.com/Movie/(.+?)/(?<movieID>\\d+)");
					foreach (Match m in mc) {
						long id = Convert.ToInt64(m.Groups["movieID"].Value);
						if (!movies.ContainsKey(id)) {
							Movie movie = GetMovie(id);
							if (callback != null && !callback(context, movie)) {
								return movies; // Update Canceled
							}
							movies.Add(id, movie);
						}
					}
					startIndex++;
					url = string.Format( urlFormat, startIndex );
					// The next-page test looks for the next page's formatted address without the
					// sort suffix.
					hasNextPage = startpage.Contains(url);
				}while( hasNextPage );
			}
			else {
				// This branch fetches urlFormat as given and ignores sort.
				string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly(urlFormat, cookies);
				
				// Check for Browse DVDs Not Loading Error
				if (startpage != null && startpage.ToLower().Contains("service is temporarily unavailable")) {
					throw new ArgumentException("Browse DVD Service Temporarily Unavailable");
				}

				MatchCollection mc = Regex.Matches(startpage, "<a href=\"http://www.netflix.com/Movie/(.+?)/(?<movieID>\\d+)");
				foreach (Match m in mc) {
					long id = Convert.ToInt64(m.Groups["movieID"].Value);
					if (!movies.ContainsKey(id)) {
						Movie movie = GetMovie(id);
						if (callback != null && !callback(context, movie)) {
							return movies; // Update Canceled
						}
						movies.Add(id, movie);
					}
				}
			}
			return movies;
		}

        public Dictionary<long, Movie> FindWatchableMovies(string searchTerms) {
            return FindWatchableMovies(searchTerms, null, null);
        }

        /// <summary>
        /// Same scan as FindMovies, but against the streaming search page and its WatchNowMovie
        /// links.
        /// </summary>
        public Dictionary<long, Movie> FindWatchableMovies(string searchTerms, MovieProcessCallback callback, object context) {
            string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/WatchNowSearch?v1=" + HttpUtility.UrlEncode(searchTerms), cookies);
            Dictionary<long, Movie> movies = new Dictionary<long, Movie>();
            MatchCollection mc = Regex.Matches(startpage, "<a href=\"http://www.netflix.com/WatchNowMovie/(.+?)/(?<movieID>\\d+)");
            foreach (Match m in mc) {
                long id = Convert.ToInt64(m.Groups["movieID"].Value);
                if (!movies.ContainsKey(id)) {
                    Movie movie = GetMovie(id);
                    if (callback != null && !callback(context, movie)) {
                        return movies; // Update Canceled
                    }
                    movies.Add(id, movie);
                }
            }

            return movies;
        }

        /// <summary>
        /// No sort suffix, no paging and no callback.
        /// </summary>
        public Dictionary<long, Movie> FindWatchableMoviesUsingURL(string urlFormat) {
            return FindWatchableMoviesUsingURL(urlFormat, "", false, null, null);
        }

        /// <summary>
        /// No sort suffix and no callback; page chooses between the paged and single-fetch modes.
        /// </summary>
        public Dictionary<long, Movie> FindWatchableMoviesUsingURL(string urlFormat, bool page) {
            return FindWatchableMoviesUsingURL(urlFormat, "", page, null, null);
        }

        /// <summary>
        /// Same paging scheme as FindMoviesUsingURL, differing only in the link pattern and the
        /// outage message.
        /// </summary>
        public Dictionary<long, Movie> FindWatchableMoviesUsingURL(string urlFormat, string sortTags, bool page, MovieProcessCallback callback, object context) {
			Dictionary<long, Movie> movies = new Dictionary<long, Movie>();
			if (page) {
				bool hasNextPage = false;
				int startIndex = 1;
				string url = string.Format(urlFormat, startIndex);
				do {
					string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly(url + sortTags, cookies);
					// Check for Browse Watchable Not Loading Error
					if (startpage != null && startpage.ToLower().Contains("service is temporarily unavailable")) {
						throw new ArgumentException("WatchNow Service Temporarily Unavailable");
					}
					MatchCollection mc = Regex.Matches(startpage, "<a href=\"http://www.netflix.com/WatchNowMovie/(.+?)/(?<movieID>\\d+)");
					foreach (Match m in mc) {
						long id = Convert.ToInt64(m.Groups["movieID"].Value);
						if (!movies.ContainsKey(id)) {
							Movie movie = GetMovie(id);
							if (callback != null && !callback(context, movie)) {
								return movies; // Update Canceled
							}
							movies.Add(id, movie);
						}
					}
					startIndex++;
					url = string.Format(urlFormat, startIndex);
					// As in the DVD version, the next page counts as present only if its address,
					// without sortTags, appears in the current page.
					hasNextPage = startpage.Contains(url);
				} while (hasNextPage);
			}
			else {
				string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly(urlFormat, cookies);
				
				// Check for Browse Watchable Not Loading Error
				if (startpage != null && startpage.ToLower().Contains("service is temporarily unavailable")) {
					throw new ArgumentException("WatchNow Service Temporarily Unavailable");
				}

				MatchCollection mc = Regex.Matches(startpage, "<a href=\"http://www.netflix.com/WatchNowMovie/(.+?)/(?<movieID>\\d+)");
				foreach (Match m in mc) {
					long id = Convert.ToInt64(m.Groups["movieID"].Value);
					if (!movies.ContainsKey(id)) {
						Movie movie = GetMovie(id);
						if (callback != null && !callback(context, movie)) {
							return movies; // Update Canceled
						}
						movies.Add(id, movie);
					}
				}
			}
			return movies;
		}

        /// <summary>
        /// Pages through a JSON list endpoint in windows of ten; the query carries movieList, the
        /// start offset and the count, and ids are found by a regex on "id":"digits" rather than by
        /// parsing the JSON.
        /// </summary>
        public Dictionary<long, Movie> FindNewWatchableMovies(string movieList, MovieProcessCallback callback, object context ) {
            Dictionary<long, Movie> movies = new Dictionary<long, Movie>();
            bool hasNextPage = false;
            int startIndex = 0;
            int fetchLength = 10;

            do {
                string moviedataurl = string.Format("http://www.netflix.com/JSON/MovieList/Merch?movieList={0},{1},{2}", movieList, startIndex, fetchLength );
                string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly(moviedataurl, cookies);

                // Check for WatchNow Error
                if (startpage != null && startpage.ToLower().Contains("service is temporarily unavailable")) {
                    throw new ArgumentException("WatchNow Service Temporarily Unavailable");
                }

                // Figure out how many were returned because the actual result set page might have been launched
                int resultCount = 0;
                // Every match counts toward resultCount, repeats included, so paging depends on
                // the raw number of id fields in the reply.
                MatchCollection mc = Regex.Matches(startpage, "\"id\":\"(?<movieID>\\d+)\"");
                foreach (Match m in mc) {
                    long id = Convert.ToInt64(m.Groups["movieID"].Value);
                    if (!movies.ContainsKey(id)) {
                        Movie movie = GetMovie(id);
                        if (callback != null && !callback(context, movie)) {
                            return movies; // Update Canceled
                        }
                        movies.Add(id, movie);
                    }
                    resultCount++;
                }
                // Update for the next run
                startIndex += fetchLength;

                // Determine if we need to query again to get more results
                hasNextPage = ( resultCount == fetchLength ); // Still need to keep going
            } while ( hasNextPage );
            return movies;
        }


        /// <summary>
        /// No page parameter and no callback, so only the given address is read, with the default
        /// pattern.
        /// </summary>
        public Dictionary<long, Movie> FindInstantQueueMoviesUsingURL(string url) {
            return FindInstantQueueMoviesUsingURL(url, null, null, null);
        }

        // Assumes that the URL already has the correct page option appended
		public Dictionary<long, Movie> FindInstantQueueMoviesUsingURL( string url, string page, MovieProcessCallback callback, object context ) {
			// The default pattern takes the id from each WatchNowMovie link that follows an input
			// with class mt and a title element; only the movieID group is read by the scanner.
			return FindInstantQueueMoviesUsingURL(url, "<input[^&]*class=\"mt\"[^&]*class=\"title\"[ ]*>[ ]*<[^/]*http://www.netflix.com/WatchNowMovie/[^\t/]+/(?<movieID>[0-9]*)[^>]+>(?<title>[^<]*)<", page, callback, context);
		}

        // Assumes that the URL already has the correct page option appended
        public Dictionary<long, Movie> FindInstantQueueMoviesUsingURL(string url, string matchPattern, string page, MovieProcessCallback callback, object context) {
            // With page set, url + page + index is fetched for index 1, 2 and so on: url U and
            // page P fetch U+P+"1" and continue only if that HTML contains U+P+"2". Without page,
            // url is fetched once as given. matchPattern must define a movieID group.
            Dictionary<long, Movie> movies = new Dictionary<long, Movie>();
            if (page != null) {
                bool hasNextPage = false;
                int startIndex = 1;

                do {

                    string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly(url + page + startIndex.ToString(), cookies);

                    // Check for WatchNow Error
                    if (startpage != null && startpage.ToLower().Contains("service is temporarily unavailable")) {
                        throw new ArgumentException("WatchNow Service Temporarily Unavailable");
                    }

                    MatchCollection mc = Regex.Matches(startpage, matchPattern);
                    foreach (Match m in mc) {
                        long id = Convert.ToInt64(m.Groups["movieID"].Value);
                        if (!movies.ContainsKey(id)) {
                            Movie movie = GetMovie(id);
                            if (callback != null && !callback(context, movie)) {
                                return movies; // Update Canceled
                            }
                            movies.Add(id, movie);
                        }
                    }
                    startIndex++;
                    hasNextPage = ( startpage.Contains(url + page + startIndex.ToString()) );
                } while (hasNextPage);
            }
            else {
                string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly(url, cookies);
                // Check for WatchNow Error
                if (startpage != null && startpage.ToLower().Contains("service is temporarily unavailable")) {
                    throw new ArgumentException("WatchNow Service Temporarily Unavailable");
                }

                MatchCollection mc = Regex.Matches(startpage, matchPattern);
                foreach (Match m in mc) {
                    long id = Convert.ToInt64(m.Groups["movieID"].Value);
                    if (!movies.ContainsKey(id)) {
                        Movie movie = GetMovie(id);
                        if (callback != null && !callback(context, movie)) {
                            return movies; // Update Canceled
                        }
                        movies.Add(id, movie);
                    }
                }
            }
            return movies;
        }

        /// <summary>
        /// Reads every genre link on the all-genres page; the pattern accepts Genre and SubGenre
        /// links with an optional second path id and an optional gpgid query value.
        /// </summary>
        public List<Genre> GetGenres() {
            string startpage = WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/AllGenres", cookies);

            List<Genre> genres = new List<Genre>();
            MatchCollection mc = Regex.Matches( startpage, "<a href='http://www.netflix.com/(Sub)*Genre/.+?/(?<genreID>\\d+)(/.+?/(?<subGenreID>\\d+)(\\?gpgid=(?<parentGenreID>\\d+)*)*)*'>(?<genreName>.+?)</a>" );
            foreach( Match m in mc ) {
                // If we have a parent and a child, then we are a subgenre
                if (m.Groups["parentGenreID"].Success && m.Groups["subGenreID"].Success) {
                    genres.Add(new Genre(Convert.ToInt32(m.Groups["subGenreID"].Value), Convert.ToInt32(m.Groups["genreID"].Value), m.Groups["genreName"].Value));
                }
                // If we only have the sub id, then we are a parent genre
                else if (m.Groups["subGenreID"].Success) {
                    genres.Add(new Genre(Convert.ToInt32(m.Groups["subGenreID"].Value), Convert.ToInt32(m.Groups["genreID"].Value), m.Groups["genreName"].Value));
                }
                // We are a regular genre we only have the genre id
                else {
                    // With only one id, the two-argument Genre is used; ids beyond int range make
                    // Convert.ToInt32 throw, and that exception is not caught here.
                    genres.Add( new Genre( Convert.ToInt32(m.Groups["genreID"].Value), m.Groups["genreName"].Value ) );
                }
            }
            return genres;
        }

        /// <summary>
        /// A GET adds the title to the disc queue and its reply is ignored; setting the flag makes
        /// the next MovieQueueList read show the real queue.
        /// </summary>
        public void AddToQueue( long movieID ) {
            // Append the queue with the requested movie
            WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/AddToQueue?movieid=" + movieID.ToString() + "&bet=disc&ftype=DD&bec=wi", cookies);
            movieQueueDirty = true;
        }

        /// <summary>
        /// Same request with the electronic-queue parameters; only the instant-queue flag is set.
        /// </summary>
        public void AddToInstantQueue(long movieID) {
            // Append the queue with the requested movie
            WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/AddToQueue?movieid=" + movieID.ToString() + "&bet=elec&ftype=ED&bec=wi", cookies);
            instantQueueDirty = true;
        }

        /// <summary>
        /// The flag is set before the result is checked, so even a rejected reorder makes the next
        /// MovieQueueList read refetch.
        /// </summary>
        public void ReorderQueue( long movieID, int newPosition ) {
            JsonQueueReorderResponse reorderResult = (JsonQueueReorderResponse) WebRequestUtilities.MakeJsonGetRequest("http://www.netflix.com/QueueReorder?movieid=" + movieID.ToString() + "&pos=" + newPosition.ToString(), typeof(JsonQueueReorderResponse), cookies);
            movieQueueDirty = true;
            if (!reorderResult.result) {
                throw new QueueException("Unable to reorder the queue.");
            }

        }

        /// <summary>
        /// Posts the queue form with one checkbox field named R plus the id, for example R12345=on
        /// for id 12345, to remove that title from the disc queue; the reply text is discarded.
        /// </summary>
        public void DeleteFromQueue( long movieID ) {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("updateQueueBtn", "updateQueueBtn");
            postData.Add("ftype", "DD"); // Remove from Queue query value as DD = DVD
            postData.Add("R" + movieID.ToString(), "on"); // Remove from Queue query value as on = on
            WebRequestUtilities.MakeHttpPostRequestTextOnly("http://www.netflix.com/Queue?inqt=DISC", postData, cookies);
            movieQueueDirty = true;
        }

        /// <summary>
        /// Same form against the electronic queue with ftype ED; only the instant-queue flag is
        /// set.
        /// </summary>
        public void DeleteFromInstantQueue(long movieID) {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("updateQueueBtn", "updateQueueBtn");
            postData.Add("ftype", "ED"); // Remove from Queue query value as ED = Electronic
            postData.Add("R" + movieID.ToString(), "on"); // Remove from Queue query value as on = on
            WebRequestUtilities.MakeHttpPostRequestTextOnly("http://www.netflix.com/Queue?inqt=ELECTRONIC", postData, cookies);
            instantQueueDirty = true;
        }

        /// <summary>
        /// Deserializes the details reply with the session cookies; GetMovie reads its id and title
        /// and sets parentID from it.
        /// </summary>
        public JsonMovieDetails GetJsonDetails( long movieID ) {
            return (JsonMovieDetails)WebRequestUtilities.MakeJsonGetRequest("http://www.netflix.com/JSON/BobData?linkCtr=BOX&movieid=" + movieID.ToString(), typeof(JsonMovieDetails), cookies);
        }

		/* Internal-methods ------------------------------------------------------------- */
        protected Dictionary<long, Movie> GetMoviesFromRss(string rssURL) {
            // The default pattern allows an optional leading number and dash, so "3- Title" and
            // "Title" both give "Title".
            return GetMoviesFromRss(rssURL, "(\\d+\\- )?(?<title>.+)");
        }

        protected Dictionary<long, Movie> GetMoviesFromRss(string rssURL, MovieProcessCallback callback, object context ) {
            return GetMoviesFromRss(rssURL, "(\\d+\\- )?(?<title>.+)", callback, context, false );
        }

        protected Dictionary<long, Movie> GetMoviesFromRss(string rssURL, string matchRegex) {
            return GetMoviesFromRss(rssURL, matchRegex, null, null, false);
        }

        protected Dictionary<long, Movie> GetMoviesFromRss(string rssURL, MovieProcessCallback callback, object context, bool onlyWatchNow) {
            return GetMoviesFromRss(rssURL, "(\\d+\\- )?(?<title>.+)", callback, context, onlyWatchNow );
        }

        /// <summary>
        /// Parses the feed with XmlResolver set to null, so external references are not resolved,
        /// then handles each item independently; an exception while handling one item drops only
        /// that item.
        /// </summary>
        protected Dictionary<long, Movie> GetMoviesFromRss(string rssURL, string matchRegex, MovieProcessCallback callback, object context, bool onlyWatchNow) {
            // Get an XML doc
            string doc = WebRequestUtilities.MakeHttpGetRequestTextOnly(rssURL, cookies);
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            Dictionary<long, Movie> movies = new Dictionary<long, Movie>();

            xml.LoadXml(doc);
            XmlNodeList nodes = xml.SelectNodes("/rss/channel/item");

            foreach (XmlNode node in nodes) {
                // An item whose title does not match matchRegex gives an empty title and is
                // skipped before any request.
                string title = Regex.Match(node.SelectSingleNode("title").InnerText, matchRegex).Groups["title"].Value;
                if (!string.IsNullOrEmpty(title)) {
                    try {
                        // Only links to Movie pages yield an id; any other link gives an empty
                        // string, Convert throws, and the catch below drops the item.
                        long id = System.Convert.ToInt64(Regex.Match(node.SelectSingleNode("link").InnerText, "http://www.netflix.com/Movie/.+?/(?<id>\\d+)").Groups["id"].Value);
                        if (!movies.ContainsKey(id)) {
                            // Check if is a watchable movie
                            bool keepMovie = true;
                            // GetMovie may return null; with onlyWatchNow set, movie.ParentID then
                            // throws and the item is dropped, and otherwise the null is added as
                            // is.
                            Movie movie = GetMovie(id);

                            if (onlyWatchNow) {
                                // Playlists are looked up by movie.ParentID rather than by the
                                // feed id.
                                MoviePlaylist[] playlists = GetMoviePlayLists(movie.ParentID);
                                if (playlists == null) {
                                    // Remove the movie
                                    keepMovie = false;
                                }
                            }
                            if (keepMovie) {
                                if (callback != null && !callback(context, movie)) {
                                    return movies; // Update Canceled
                                }
                                movies.Add(id, movie);
                            }
                        }
                    }
                    catch {
                        // Eat it
                    }
                }
            }
            return movies;
        }

		/* Utility methods ------------------------------------------------------------- */
        public Movie AddMovieToCache(Movie movie) {
            // A null movie is returned as null and not stored, so failed lookups are never cached;
            // an existing entry with the same ID is overwritten.
            if( movie != null ) {
                if (!MovieCache.ContainsKey(movie.ID)) {
                    MovieCache.Add(movie.ID, movie);
                }
                else {
                    MovieCache[movie.ID] = movie;
                }
            }
            return movie;
        }

        /// <summary>
        /// Empties the static cache, which affects every session in the process.
        /// </summary>
        public void ClearMovieCache() {
            // Reset the cache
            MovieCache.Clear();
        }

        /// <summary>
        /// Same rule as AddMovieToCache: null lists are not stored and an existing entry for
        /// movieid is replaced.
        /// </summary>
        public MoviePlaylist[] AddPlaylistsToCache( long movieid, MoviePlaylist[] playlists) {
            if (playlists != null) {
                if (!PlaylistsCache.ContainsKey(movieid)) {
                    PlaylistsCache.Add(movieid, playlists);
                }
                else {
                    PlaylistsCache[movieid] = playlists;
                }
            }
            return playlists;
        }

        /// <summary>
        /// Empties the static playlist cache for every session in the process.
        /// </summary>
        public void ClearPlaylistCache() {
            // Reset the cache
            PlaylistsCache.Clear();
        }

        /// <summary>
        /// Sends the logout request with the session cookies and ignores the reply.
        /// </summary>
        public void LogOff() {
            WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/LogoutPage", cookies);
        }

        /// <summary>
        /// Disposing only logs off; the static caches stay filled for any later session.
        /// </summary>
        public void Dispose() {
            this.LogOff();
        }
	}
}
