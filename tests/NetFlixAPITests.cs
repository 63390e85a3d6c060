/*
 * Tests the NetFlixAPI session against a NetflixSite built from its data file. The constructor
 * signs in and empties the movie and playlist caches; Dispose closes the session and then the
 * site. The tests cover sign-in refusals, the list feeds and their stop callbacks, movie lookup
 * with caching, search, paged URL browsing and the flattened genre tree. They also check that
 * queue edits appear in the session's queue properties, and the watch-now playlists, streams and
 * previews. The expected ids and titles are those held in the site's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Torteno.Utilities.NetFlixAPI;
using Stubs;
using Torteno.Utilities.NetFlix;
using Xunit;
using NetFlixSession = Common.Torteno.Utilities.NetFlixAPI.NetFlixSession;

namespace Tests
{
    [Collection("NetflixSite")]
    public class NetFlixAPITests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own NetflixSite and
        /// session.
        /// </summary>
        readonly NetflixSite site = new NetflixSite();
        readonly NetFlixSession session;

        public NetFlixAPITests()
        {
            session = new NetFlixSession(site.Data.Account.Email, site.Data.Account.Password, true);
            // The caches are shared by every session in the process.
            session.ClearMovieCache();
            session.ClearPlaylistCache();
        }

        public void Dispose()
        {
            // The session is closed before the site it talks to.
            session.Dispose();
            site.Dispose();
        }

        [Fact]
        public void SignInRefusesMaintenanceAndAWrongPassword()
        {
            site.Maintenance = true;
            // With Maintenance on, sign-in throws ArgumentException; LoginFailedException is
            // reserved for a wrong password.
            Assert.Throws<ArgumentException>(() => new NetFlixSession(site.Data.Account.Email, site.Data.Account.Password, false));
            site.Maintenance = false;
            Assert.Throws<LoginFailedException>(() => new NetFlixSession(site.Data.Account.Email, "wrong", false));
            // Once Maintenance is off, the correct password signs in, and LogOff ends that extra
            // session.
            new NetFlixSession(site.Data.Account.Email, site.Data.Account.Password, false).LogOff();
        }

        [Fact]
        public void FeedsGiveTheListsAndOnlyWatchNowDropsTheRest()
        {
            Assert.Equal(new long[] { 60002, 60005, 60004, 60008, 60006 }, session.GetQueue().Keys);
            // With true as the third argument, only titles that can be watched now are kept; of
            // the five queued titles, only 60005 is.
            Assert.Equal(new long[] { 60005 }, session.GetQueue(null, null, true).Keys);
            Assert.Equal(new long[] { 60010, 60012 }, session.GetMoviesAtHome().Keys);
            Assert.Equal(70001, session.GetRecommendations().Keys.First());
            Assert.Equal(new long[] { 60010, 60012 }, session.GetRecentlyShippedMovies().Keys);
            Assert.Equal(new long[] { 60009 }, session.GetRecentlyReceivedMovies(null, null).Keys);
            Assert.Equal(13, session.GetNewReleases().Count);
            Assert.Equal(13, session.GetTop100().Count);
            Assert.Equal(new long[] { 60011, 60005, 60006 }, session.GetTop25(30).Keys);
            // A callback returning false stops the feed before that movie.
            Assert.Equal(new long[] { 60002 }, session.GetQueue((context, movie) => movie.ID != 60005, null).Keys);
        }

        [Fact]
        public void MovieLookupCachesAndNamesSeriesEntries()
        {
            Movie movie = session.GetMovie(60001);
            Assert.Equal("The Quiet Verdict", movie.Title);
            // Assert.Same shows that the second lookup returns the cached object rather than
            // building a new one.
            Assert.Same(movie, session.GetMovie(60001));
            Assert.Equal("60001", session.GetJsonDetails(60001).id);

            Movie entry = session.GetMovie(70011);
            // An entry of a series is titled with the series title, a comma, and its own title. It
            // keeps its own ID and has the series as ParentID.
            Assert.Equal("Fog Harbor (3-Disc Series), Pilot", entry.Title);
            Assert.Equal(70011, entry.ID);
            Assert.Equal(70001, entry.ParentID);
            // A series looked up directly has its own id as ParentID.
            Assert.Equal(70001, session.GetMovie(70001).ParentID);

            // An unknown id gives null and leaves no entry in MovieCache, so a later lookup asks
            // the site again.
            Assert.Null(session.GetMovie(99999));
            Assert.False(session.MovieCache.ContainsKey(99999L));
            session.ClearMovieCache();
            Assert.Empty(session.MovieCache);
        }

        [Fact]
        public void SearchesKeepEachTitleOnceAndStopWhenTheCallbackSaysSo()
        {
            // Both titles match "harbor", and each appears once in the result.
            Assert.Equal(new long[] { 60002, 70001 }, session.FindMovies("harbor").Keys);
            // The callback returns false for 70001, so the search stops there and keeps only what
            // came before.
            Assert.Equal(new long[] { 60002 }, session.FindMovies("harbor", (context, movie) => movie.ID != 70001, null).Keys);
            Assert.Equal(new long[] { 70001 }, session.FindWatchableMovies("harbor").Keys);
        }

        [Fact]
        public void BrowsingByUrlReadsEveryPage()
        {
            // The {0} in the URL takes the page number, so the call with true reads genre 10 page
            // by page and appends "&sort=title". The genre 31 call has no placeholder and passes
            // false.
            Assert.Equal(new long[] { 60001, 60002, 60008, 60010, 60012 }, session.FindMoviesUsingURL("http://www.netflix.com/BrowseGenre?gid=10&pn={0}", "&sort=title", true, null, null).Keys);
            Assert.Equal(new long[] { 60003, 60007, 60009 }, session.FindWatchableMoviesUsingURL("http://www.netflix.com/WatchNowGenre?gid=20&pn={0}", true).Keys);
            Assert.Equal(new long[] { 60005, 60006, 60011 }, session.FindMoviesUsingURL("http://www.netflix.com/BrowseGenre?gid=31", "", false, null, null).Keys);
            // The new watchable titles equal the site's NewInstant list, in the same order.
            Assert.Equal(site.Data.Lists["NewInstant"], session.FindNewWatchableMovies("NewInstant", null, null).Keys);
            // The instant queue read by URL gives the same five titles that InstantQueueList holds
            // after the edits below.
            Assert.Equal(new long[] { 60001, 60003, 70001, 60007, 60011 }, session.FindInstantQueueMoviesUsingURL("http://www.netflix.com/Queue?inqt=wn", "&pn=", null, null).Keys);
        }

        [Fact]
        public void GenresKeepSubGenresUnderTheirParent()
        {
            List<Genre> genres = session.GetGenres();

            // Genres come back flattened: each parent is followed by its sub-genres, and top-level
            // genres have ParentID 0.
            Assert.Equal(new[] { 10, 11, 12, 20, 21, 22, 30, 31, 40, 41 }, genres.Select(g => g.ID));
            Assert.Equal(new[] { 0, 10, 10, 0, 20, 20, 0, 30, 0, 40 }, genres.Select(g => g.ParentID));
            // GetGenres also fills GenreList with the same ten genres.
            Assert.Equal(10, session.GenreList.Count);
        }

        [Fact]
        public void QueueListsShowChangesMadeThroughTheSession()
        {
            // AddToQueue appends, so 60001 becomes the last key of MovieQueueList.
            session.AddToQueue(60001);
            Assert.Equal(60001, session.MovieQueueList.Keys.Last());
            // Positions count from 1: moving 60001 to 2 gives 60002, 60001, 60005 at the head of
            // the queue.
            session.ReorderQueue(60001, 2);
            Assert.Equal(new long[] { 60002, 60001, 60005 }, session.MovieQueueList.Keys.Take(3));
            session.DeleteFromQueue(60001);
            Assert.DoesNotContain(60001, session.MovieQueueList.Keys);
            // Reordering a title that is no longer queued throws QueueException.
            Assert.Throws<QueueException>(() => session.ReorderQueue(60001, 1));

            session.AddToInstantQueue(60005);
            Assert.Contains(60005, session.InstantQueueList.Keys);
            session.DeleteFromInstantQueue(60005);
            // Deleting 60005 returns the instant queue to its starting five titles.
            Assert.Equal(new long[] { 60001, 60003, 70001, 60007, 60011 }, session.InstantQueueList.Keys);
            // InstantQueueList and a fresh GetInstantQueue agree key for key.
            Assert.Equal(session.InstantQueueList.Keys, session.GetInstantQueue().Keys);
        }

        [Fact]
        public void WatchNowGivesPlaylistsStreamsAndPreview()
        {
            MoviePlaylist[] entries = session.GetMoviePlayLists(70001);
            // A series gives one playlist per entry, in the series' order.
            Assert.Equal(new[] { "Pilot", "Salt & Silver", "Low Tide" }, entries.Select(e => e.Title));
            Assert.Equal(42, entries[1].Length);
            // The array returned is the one stored in PlaylistsCache under the series id.
            Assert.Same(entries, session.PlaylistsCache[70001L]);
            // For a series, GetMoviePlayList gives the first entry (70011). For a plain title that
            // can be watched now (60001), it gives the title itself.
            Assert.Equal(70011, session.GetMoviePlayList(70001).ID);
            Assert.Equal("The Quiet Verdict", session.GetMoviePlayList(60001).Title);
            // A title that cannot be watched now has no playlists, so the result is null.
            Assert.Null(session.GetMoviePlayLists(60002));

            MoviesPlaylistStream[] streams = session.GetMovieStreams(70012);
            // Each stream uses one of the site's bitrates in order. Its URL is built from the
            // entry id and the bitrate.
            Assert.Equal(new[] { 500, 1500 }, streams.Select(s => s.Bitrate));
            Assert.Equal("http://www.netflix.com/Stream/70012/500.wmv", streams[0].Url);
            Assert.Null(session.GetMovieStreams(60002));

            Assert.Equal("http://www.netflix.com/Preview/60001.wmv", session.GetMoviePreview(60001));
        }
    }
}
