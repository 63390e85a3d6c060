// Stand-in for the web site that both NetFlixSession classes and Movie call (http://www.netflix.com,
// https://www.netflix.com and http://rss.netflix.com), which can't be reached here. An HttpListener
// on 127.0.0.1 at a free port serves pages computed from the state in site.json; while a site runs,
// WebRequest hands every request for those three prefixes to it, path and query kept. That
// registration is process-wide, so only one site should run at a time. It never redirects.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Stubs
{
    /// <summary>
    /// A running stand-in of the Netflix web site.
    /// </summary>
    public class NetflixSite : IDisposable
    {
        #region Fields

        /// <summary>
        /// How many rows a paged list shows.
        /// </summary>
        public const int PageSize = 2;

        protected static int currentPort;
        protected static bool registered;

        protected int port;

        protected HttpListener listener = new HttpListener();
        protected HashSet<string> sessions = new HashSet<string>();
        protected Dictionary<long, TitleData> titles;
        protected Dictionary<long, TitleData> seriesOfEntry = new Dictionary<long, TitleData>();

        #endregion

        #region Constructors

        /// <summary>
        /// Starts a site with the state in the site.json beside this assembly.
        /// </summary>
        public NetflixSite()
            : this(Path.Combine(AppContext.BaseDirectory, "site.json"))
        {
        }

        /// <summary>
        /// Starts a site with the state in the given data file.
        /// </summary>
        /// <param name="dataFile">The path of the data file.</param>
        public NetflixSite(string dataFile)
        {
            Data = JsonSerializer.Deserialize<SiteData>(File.ReadAllText(dataFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            titles = Data.Titles.ToDictionary(t => t.Id);
            foreach (TitleData series in Data.Titles)
                foreach (EntryData entry in series.Entries)
                    seriesOfEntry.Add(entry.Id, series);

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            currentPort = port;
            if (!registered)
            {
                foreach (string prefix in new[] { "http://www.netflix.com/", "https://www.netflix.com/", "http://rss.netflix.com/" })
                    WebRequest.RegisterPrefix(prefix, new RequestCreator());
                registered = true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the site's state; adds, moves and removals change it.
        /// </summary>
        public SiteData Data { get; private set; }

        /// <summary>
        /// Gets or sets whether the home page announces scheduled maintenance.
        /// </summary>
        public bool Maintenance { get; set; }

        #endregion

        #region Serving

        /// <summary>
        /// Hands the requests for the site's prefixes to the running site.
        /// </summary>
        protected class RequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp("http://127.0.0.1:" + currentPort + uri.PathAndQuery);
            }
        }

        protected void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    string body;
                    lock (Data)
                        body = Answer(context.Request, context.Response);
                    if (body == null)
                    {
                        context.Response.StatusCode = 404;
                        body = "Not found";
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// Answers one request; null means 404.
        /// </summary>
        protected string Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            NameValueCollection query = request.QueryString;
            string session = request.Cookies["NetflixId"]?.Value;
            bool member = session != null && sessions.Contains(session);
            bool feedOwner = query["id"] == Data.Account.RssId;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            TitleData title = FindTitle(query["movieid"]);
            // Only whole titles, not series entries, go on queues.
            TitleData queueable = title != null && titles.ContainsKey(title.Id) ? title : null;

            switch (path[0])
            {
                case "":
                    return Page(Maintenance ? "<h1>Scheduled Maintenance</h1>" : "<a href=\"http://www.netflix.com/Login\">Sign In</a>");
                case "Login":
                    if (request.HttpMethod != "POST")
                    {
                        response.AppendHeader("Set-Cookie", "VisitorId=" + Guid.NewGuid().ToString("N") + "; path=/");
                        return Page("<form method=\"post\" action=\"https://www.netflix.com/Login\"></form>");
                    }
                    NameValueCollection form = ReadForm(request);
                    if (form["email"] != Data.Account.Email || form["password1"] != Data.Account.Password)
                        return Page("Sign in failed.");
                    session = Guid.NewGuid().ToString("N");
                    sessions.Add(session);
                    response.AppendHeader("Set-Cookie", "NetflixId=" + session + "; path=/");
                    return Page("Welcome.");
                case "MemberHome":
                    return Page(member ? "<a href=\"http://www.netflix.com/YourAccount\">Your Account</a>" : "<a href=\"http://www.netflix.com/Login\">Sign In</a>");
                case "RSSFeeds":
                    if (!member)
                        return Page("<a href=\"http://www.netflix.com/Login\">Sign In</a>");
                    return Page(string.Join("\n", new[] { "QueueRSS", "AtHomeRSS", "RecommendationsRSS", "TrackingRSS" }
                        .Select(feed => "<a href=\"http://rss.netflix.com/" + feed + "?id=" + Data.Account.RssId + "\">" + feed + "</a>")));
                case "LogoutPage":
                    sessions.Remove(session ?? "");
                    return Page("You have signed out.");

                case "QueueRSS":
                    return feedOwner ? Feed(Data.DiscQueue.Select((id, i) => (i + 1) + "- " + titles[id].Title), Data.DiscQueue) : null;
                case "AtHomeRSS":
                    return feedOwner ? Feed(Data.AtHome.Select(id => titles[id].Title), Data.AtHome) : null;
                case "RecommendationsRSS":
                    if (!feedOwner)
                        return null;
                    List<long> recommended = Data.Titles.Where(t => !Data.DiscQueue.Contains(t.Id) && !Data.AtHome.Contains(t.Id))
                                                        .OrderByDescending(t => t.Rating).Take(5).Select(t => t.Id).ToList();
                    return Feed(recommended.Select(id => titles[id].Title), recommended);
                case "TrackingRSS":
                    return feedOwner ? Feed(Data.Shipped.Select(id => "Shipped: " + titles[id].Title).Concat(Data.Received.Select(id => "Received: " + titles[id].Title)),
                                            Data.Shipped.Concat(Data.Received)) : null;
                case "NewReleasesRSS":
                    List<long> newest = Data.Titles.OrderByDescending(t => t.Year).Select(t => t.Id).ToList();
                    return Feed(newest.Select(id => titles[id].Title), newest);
                case "Top100RSS":
                case "Top25RSS":
                    int[] genres = path[0] == "Top25RSS" ? GenreAndSubGenres(Convert.ToInt32(query["gid"])) : null;
                    List<long> best = Data.Titles.Where(t => genres == null || genres.Contains(t.Genre)).OrderByDescending(t => t.Rating)
                                                 .Take(genres == null ? 100 : 25).Select(t => t.Id).ToList();
                    return Feed(best.Select((id, i) => (i + 1) + "- " + titles[id].Title), best);

                case "JSON":
                    return AnswerJson(path[1], query, title, queueable, member);
                case "Search":
                    return Page(string.Join("\n", Matching(query["v1"]).Select(t =>
                        "<a href=\"" + MovieLink(t) + "\"><img src=\"http://cdn-0.nflximg.com/us/boxshots/small/" + t.Id + ".jpg\"/></a>\n" +
                        "<a href=\"" + MovieLink(t) + "\">" + HttpUtility.HtmlEncode(t.Title) + "</a>")));
                case "WatchNowSearch":
                    return Page(string.Join("\n", Matching(query["v1"]).Where(t => t.WatchNow).Select(t =>
                        "<a href=\"http://www.netflix.com/WatchNowMovie?movieid=" + t.Id + "&amp;trkid=1\">" + HttpUtility.HtmlEncode(t.Title) + "</a>\n" +
                        "<a href=\"http://www.netflix.com/WatchNowMovie?movieid=" + t.Id + "&amp;trkid=2\">Play</a>\n" +
                        "<a href=\"" + WatchLink(t) + "\"><img src=\"http://cdn-0.nflximg.com/us/boxshots/small/" + t.Id + ".jpg\"/></a>")));
                case "AllGenres":
                    return AllGenres();
                case "BrowseGenre":
                case "WatchNowGenre":
                    bool watch = path[0] == "WatchNowGenre";
                    int gid = Convert.ToInt32(query["gid"]);
                    int[] inGenre = GenreAndSubGenres(gid);
                    IEnumerable<TitleData> browsed = Data.Titles.Where(t => inGenre.Contains(t.Genre) && (!watch || t.WatchNow));
                    return Paged(browsed, query["pn"], "http://www.netflix.com/" + path[0] + "?gid=" + gid + "&pn=",
                                 t => "<a href=\"" + (watch ? WatchLink(t) : MovieLink(t)) + "\">" + HttpUtility.HtmlEncode(t.Title) + "</a>");

                case "AddToQueue":
                    if (!member)
                        return Forbidden(response);
                    if (queueable == null)
                        return null;
                    List<long> queue = query["bet"] == "elec" ? Data.InstantQueue : Data.DiscQueue;
                    if (!queue.Contains(queueable.Id))
                        queue.Add(queueable.Id);
                    return Page(HttpUtility.HtmlEncode(queueable.Title) + " is in your queue.");
                case "QueueReorder":
                    bool moved = member && queueable != null && Data.DiscQueue.Remove(queueable.Id);
                    if (moved)
                        Data.DiscQueue.Insert(Math.Clamp(Convert.ToInt32(query["pos"]), 1, Data.DiscQueue.Count + 1) - 1, queueable.Id);
                    return "{\"result\":" + (moved ? "true" : "false") + "}";
                case "Queue":
                    if (!member)
                        return Forbidden(response);
                    if (request.HttpMethod == "POST")
                    {
                        List<long> edited = query["inqt"] == "ELECTRONIC" ? Data.InstantQueue : Data.DiscQueue;
                        NameValueCollection removals = ReadForm(request);
                        foreach (string key in removals.AllKeys.Where(k => k != null && k.StartsWith("R") && removals[k] == "on"))
                            edited.Remove(Convert.ToInt64(key.Substring(1)));
                        return Page("Your queue has been updated.");
                    }
                    if (query["inqt"] != "wn")
                        return null;
                    return Paged(Data.InstantQueue.Select(id => titles[id]), query["pn"], "http://www.netflix.com/Queue?inqt=wn&pn=",
                                 t => "<tr><td><input type=\"checkbox\" class=\"mt\" name=\"R" + t.Id + "\"/></td><td class=\"title\"><a href=\"" + WatchLink(t) +
                                      "?trkid=2&amp;lnkctr=iq\">" + HttpUtility.HtmlEncode(t.Title) + "</a></td></tr>");
                case "WatchNowMovie":
                    return WatchNowMovie(FindTitle(path.Length > 1 ? path[1] : null));
                case "WatchNowPlayer":
                    return WatchNowPlayer(title);
                case "Movies":
                    return path.Length > 2 && FindTitle(path[2]) != null ? Page("<script>var preview = { bl: \"http://www.netflix.com/Preview/" + path[2] + ".wmv\" };</script>") : null;
            }

            return null;
        }

        /// <summary>
        /// Answers the JSON routes under /JSON/.
        /// </summary>
        protected string AnswerJson(string route, NameValueCollection query, TitleData title, TitleData queueable, bool member)
        {
            switch (route)
            {
                case "BobData":
                    if (title == null)
                        return null;
                    TitleData record = seriesOfEntry.ContainsKey(title.Id) ? seriesOfEntry[title.Id] : title;
                    decimal rating;
                    Data.Account.Ratings.TryGetValue(record.Id, out rating);
                    return JsonSerializer.Serialize(new
                    {
                        id = record.Id.ToString(),
                        title = record.Title,
                        mpaa = record.Mpaa,
                        year = record.Year.ToString(),
                        synopsis = record.Synopsis,
                        genre = FindGenre(record.Genre).Name,
                        starring = record.Actors.Select(id => new { id, name = Data.People[id] }),
                        directors = record.Directors.Select(id => new { id, name = Data.People[id] }),
                        ratedPredictCount = Data.Account.Ratings.Count,
                        starClarityData = new { rating = rating.ToString(), prediction = record.Predicted.ToString(), custName = Data.Account.Email, average = record.Rating.ToString() }
                    });
                case "AddToQueue":
                case "QueueAddConfirmation":
                    // 0: the title is queued; 1: no such title; 2: not signed in.
                    int resultCode = !member ? 2 : queueable == null ? 1 : 0;
                    if (resultCode == 0 && route == "AddToQueue" && !Data.DiscQueue.Contains(queueable.Id))
                        Data.DiscQueue.Add(queueable.Id);
                    if (resultCode == 0 && !Data.DiscQueue.Contains(queueable.Id))
                        resultCode = 1;
                    return JsonSerializer.Serialize(new
                    {
                        similarMovies = new object[0],
                        connections = new object[0],
                        movieAdded = new { id = queueable?.Id ?? 0, title = queueable?.Title, resultCode }
                    });
                case "MovieList":
                    string[] slice = (query["movieList"] ?? "").Split(',');
                    List<long> list;
                    if (slice.Length != 3 || !Data.Lists.TryGetValue(slice[0], out list))
                        return null;
                    return "{\"movies\":[" + string.Join(",", list.Skip(Convert.ToInt32(slice[1])).Take(Convert.ToInt32(slice[2]))
                                                               .Select(id => "{\"id\":\"" + id + "\",\"title\":" + JsonSerializer.Serialize(titles[id].Title) + "}")) + "]}";
            }

            return null;
        }

        #endregion

        #region Pages

        protected string AllGenres()
        {
            StringBuilder page = new StringBuilder();
            foreach (GenreData genre in Data.Genres)
            {
                page.Append("<a href='http://www.netflix.com/Genre?sgid=" + genre.Id + "'>" + genre.Name + "</a>\n");
                foreach (GenreData sub in genre.SubGenres)
                    page.Append("<a href='http://www.netflix.com/SubGenre?sgid=" + sub.Id + "&pgid=" + genre.Id + "'>" + sub.Name + "</a>\n");
            }
            foreach (GenreData genre in Data.Genres)
            {
                page.Append("<a href='http://www.netflix.com/Genre/" + Slug(genre.Name) + "/" + genre.Id + "'>" + genre.Name + "</a>\n");
                foreach (GenreData sub in genre.SubGenres)
                    page.Append("<a href='http://www.netflix.com/SubGenre/" + Slug(genre.Name) + "/" + genre.Id + "/" + Slug(sub.Name) + "/" + sub.Id + "?gpgid=" + genre.Id + "'>" + sub.Name + "</a>\n");
            }
            return Page(page.ToString());
        }

        /// <summary>
        /// A series lists its entries; a watchable title has the single-title form.
        /// </summary>
        protected string WatchNowMovie(TitleData title)
        {
            if (title == null || !title.WatchNow)
                return null;
            if (title.Entries.Count == 0)
                return Page("<h1 class=\"title\">\n  " + HttpUtility.HtmlEncode(title.Title) + "</h1><a href=\"" + WatchLink(title) + "?trkid=3\">Play</a>");
            return Page("<ul>\n" + string.Join("", title.Entries.Select(entry =>
                "<li class=\"movie seriesMember seriesMemberShowLength\"><a href=\"http://www.netflix.com/WatchNowPlayer?movieid=" + entry.Id + "\">Play</a>\n" +
                "<span class=\"label\">Length:</span> " + entry.Length + " minutes\n" +
                "<span class=\"title\">" + HttpUtility.HtmlEncode(entry.Title) + "</span></li>\n")) + "</ul>");
        }

        /// <summary>
        /// The player page of a watchable title or series entry, with the streams of the title or of every entry of its series.
        /// </summary>
        protected string WatchNowPlayer(TitleData title)
        {
            if (title == null)
                return null;
            if (!title.WatchNow)
                return Page("This title can't be watched instantly.");
            IEnumerable<long> ids = title.Entries.Count > 0 ? title.Entries.Select(e => e.Id) : new[] { title.Id };
            var movies = ids.Select(id => new
            {
                id = id.ToString(),
                streams = Data.Bitrates.Select((bitrate, i) => new { url = "http://www.netflix.com/Stream/" + id + "/" + bitrate + ".wmv", bitrate, dlid = id * 100 + i, requiredBandwidth = bitrate * 5 / 4 })
            });
            return Page("<script type=\"text/javascript\">\nvar WNPlaylistMovies = " + JsonSerializer.Serialize(new { movies }) + ";\n</script>");
        }

        /// <summary>
        /// All rows, or with a page number a page of rows and the next page's link while more remain.
        /// </summary>
        protected string Paged(IEnumerable<TitleData> rows, string pageNumber, string pageUrl, Func<TitleData, string> row)
        {
            if (pageNumber == null)
                return Page(string.Join("\n", rows.Select(row)));
            int page = Convert.ToInt32(pageNumber);
            List<TitleData> all = rows.ToList();
            string text = string.Join("\n", all.Skip((page - 1) * PageSize).Take(PageSize).Select(row));
            if (page * PageSize < all.Count)
                text += "\n<a href=\"" + pageUrl + (page + 1) + "\">Next</a>";
            return Page(text);
        }

        protected string Feed(IEnumerable<string> itemTitles, IEnumerable<long> ids)
        {
            return new XElement("rss", new XAttribute("version", "2.0"),
                new XElement("channel", new XElement("title", "Netflix"),
                    itemTitles.Zip(ids, (itemTitle, id) => new XElement("item", new XElement("title", itemTitle), new XElement("link", MovieLink(titles[id])))))).ToString();
        }

        protected static string Page(string body)
        {
            return "<html><body>\n" + body + "\n</body></html>";
        }

        protected static string Forbidden(HttpListenerResponse response)
        {
            response.StatusCode = 403;
            return Page("Please sign in.");
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A title or a series entry by id; null when there is none.
        /// </summary>
        protected TitleData FindTitle(string id)
        {
            long movieID;
            if (!long.TryParse(id, out movieID))
                return null;
            if (titles.ContainsKey(movieID))
                return titles[movieID];
            if (!seriesOfEntry.ContainsKey(movieID))
                return null;
            TitleData series = seriesOfEntry[movieID];
            return new TitleData { Id = movieID, Title = series.Entries.First(e => e.Id == movieID).Title, WatchNow = series.WatchNow };
        }

        protected GenreData FindGenre(int id)
        {
            return Data.Genres.Concat(Data.Genres.SelectMany(g => g.SubGenres)).First(g => g.Id == id);
        }

        protected int[] GenreAndSubGenres(int id)
        {
            return new[] { id }.Concat(Data.Genres.Where(g => g.Id == id).SelectMany(g => g.SubGenres).Select(g => g.Id)).ToArray();
        }

        /// <summary>
        /// The titles whose name holds every word of the search.
        /// </summary>
        protected IEnumerable<TitleData> Matching(string searchTerms)
        {
            string[] words = (searchTerms ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return Data.Titles.Where(t => words.Length > 0 && words.All(w => t.Title.Contains(w, StringComparison.OrdinalIgnoreCase)));
        }

        protected static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            return HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
        }

        protected static string Slug(string name)
        {
            return Regex.Replace(name, "[^a-zA-Z0-9]+", "_").Trim('_');
        }

        protected static string MovieLink(TitleData title)
        {
            return "http://www.netflix.com/Movie/" + Slug(title.Title) + "/" + title.Id;
        }

        protected static string WatchLink(TitleData title)
        {
            return "http://www.netflix.com/WatchNowMovie/" + Slug(title.Title) + "/" + title.Id;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Stops the site.
        /// </summary>
        public void Dispose()
        {
            listener.Close();
        }

        #endregion
    }
}
