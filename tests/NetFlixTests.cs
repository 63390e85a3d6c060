/*
 * Tests the Utilities.NetFlix session against a NetflixSite built fresh for each test. It also
 * declares the NetflixSite collection, which the API tests join as well, so no two of these tests
 * run at once. SignIn opens a session with the account from the site's data. CookieSession
 * subclasses the session only to expose its cookies field, so a test can replay requests with
 * them. The tests check sign-in and sign-out, the member and public feeds, movie details and URLs,
 * search with a stop callback, genre parents, and queue edits read back through GetQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Stubs;
using Torteno.Utilities;
using Torteno.Utilities.NetFlix;
using Xunit;

namespace Tests
{
    /// <summary>The tests that use the stand-in site, which takes over the site's addresses for the whole process.</summary>
    [CollectionDefinition("NetflixSite", DisableParallelization = true)]
    public class NetflixSiteCollection
    {
    }

    [Collection("NetflixSite")]
    public class NetFlixTests : IDisposable
    {
        readonly NetflixSite site = new NetflixSite();

        public void Dispose()
        {
            site.Dispose();
        }

        NetFlixSession SignIn()
        {
            return new NetFlixSession(site.Data.Account.Email, site.Data.Account.Password);
        }

        class CookieSession : NetFlixSession
        {
            public CookieSession(string email, string password) : base(email, password) { }
            /// <summary>
            /// This accessor exposes the session's cookies field, so requests made outside the
            /// session carry its sign-in.
            /// </summary>
            public CookieCollection Cookies { get { return cookies; } }
        }

        [Fact]
        public void SignInChecksThePasswordAndDisposeEndsTheSession()
        {
            Assert.Throws<LoginFailedException>(() => new NetFlixSession(site.Data.Account.Email, "wrong"));

            CookieSession session = new CookieSession(site.Data.Account.Email, site.Data.Account.Password);
            // Seeing "Your Account" on MemberHome shows that the session's cookies identify a
            // signed-in member.
            Assert.Contains("Your Account", WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/MemberHome", session.Cookies));
            session.Dispose();
            // After Dispose the same cookies no longer get the member page, so disposing signs the
            // member out on the site.
            Assert.DoesNotContain("Your Account", WebRequestUtilities.MakeHttpGetRequestTextOnly("http://www.netflix.com/MemberHome", session.Cookies));
        }

        [Fact]
        public void FeedsGiveTheMembersAndPublicLists()
        {
            NetFlixSession session = SignIn();

            // The queue keeps its order and loses the "N- " numbering.
            Assert.Equal(new[] { "Harbor Lights", "Orbit of Glass", "The Paper Senator", "The Last Courier", "Captain Nobody & the Moon" }, session.GetQueue().Values.Select(m => m.Title));
            Assert.Equal(new long[] { 60010, 60012 }, session.GetMoviesAtHome().Keys);
            Assert.Equal(new long[] { 70001, 60011, 60001, 60009, 60003 }, session.GetRecommendations().Keys);
            // The tracking feed holds both kinds; each call keeps its own.
            Assert.Equal(new[] { "Iron Meadow", "Midnight Docket" }, session.GetRecentlyShippedMovies().Values.Select(m => m.Title));
            Assert.Equal(new[] { "Garden Party" }, session.GetRecentlyReceivedMovies().Values.Select(m => m.Title));
            // The first new release is looked up in the site data by id to check that it is a 2008
            // title.
            Assert.Equal(2008, site.Data.Titles.First(t => t.Id == session.GetNewReleases().Keys.First()).Year);
            Assert.Equal("Fog Harbor (3-Disc Series)", session.GetTop100().Values.First().Title);
        }

        [Fact]
        public void MovieLookupGivesItsDetailsAndUrls()
        {
            Movie movie = SignIn().GetMovie(60001);
            MovieDetails details = movie.Details;

            Assert.Equal("The Quiet Verdict", movie.Title);
            // The movie URL turns spaces into underscores and ends with the id.
            Assert.Equal("http://www.netflix.com/Movies/The_Quiet_Verdict/60001", movie.Url);
            // The " (3-Disc Series)" suffix is left out of the URL, which gives Fog_Harbor.
            Assert.Equal("http://www.netflix.com/Movies/Fog_Harbor/70001", new Movie(70001, "Fog Harbor (3-Disc Series)").Url);
            Assert.EndsWith("/us/boxshots/large/60001.jpg", movie.LargeBoxImageUrl);
            Assert.Equal(2007, details.Year);
            Assert.Equal("PG-13", details.MpaaRating);
            Assert.Equal("Courtroom Dramas", details.Genre);
            Assert.Equal(4.1m, details.AverageRating);
            Assert.Equal(4.3m, details.PredictedRating);
            Assert.Equal(0m, details.CustomerRating);
            Assert.StartsWith("A junior clerk", details.Synopsis);
            // A person's URL is the RoleDisplay page with the person id.
            Assert.Equal("http://www.netflix.com/RoleDisplay?personid=9001", details.Directors.Single().Url);
            Assert.Equal(new[] { "Elena Marsh", "Farid Osei" }, details.Actors.Select(p => p.Name));
            // No directors leaves the array null.
            Assert.Null(new Movie(60006, "Captain Nobody & the Moon").Details.Directors);
        }

        [Fact]
        public void SearchKeepsEachTitleOnceAndStopsWhenTheCallbackSaysSo()
        {
            NetFlixSession session = SignIn();

            Assert.Equal(new long[] { 60002, 70001 }, session.FindMovies("harbor").Keys);
            Assert.Equal(new long[] { 60002 }, session.FindMovies("harbor", (context, movie) => movie.ID != 70001, null).Keys);
            // Only the series can be watched now, so of the two matches only it remains.
            Assert.Equal(new[] { "Fog Harbor (3-Disc Series)" }, session.FindWatchableMovies("harbor").Values.Select(m => m.Title));
        }

        [Fact]
        public void GenresGiveSubGenresTheirParent()
        {
            List<Genre> genres = SignIn().GetGenres();

            Assert.Equal(10, genres.Count);
            // Top-level genres have ParentID 0, and a sub-genre has its parent's id.
            Assert.Equal(0, genres.Single(g => g.Name == "Drama").ParentID);
            Assert.Equal(10, genres.Single(g => g.Name == "Courtroom Dramas").ParentID);
        }

        [Fact]
        public void QueueEditsShowInTheNextQueue()
        {
            NetFlixSession session = SignIn();

            session.AddToQueue(60001);
            Assert.Equal(60001, session.GetQueue().Keys.Last());
            // Position 1 moves 60001 to the front; the rest keep their order, as the next line
            // checks.
            session.ReorderQueue(60001, 1);
            Assert.Equal(new long[] { 60001, 60002, 60005, 60004, 60008, 60006 }, session.GetQueue().Keys);
            session.DeleteFromQueue(60001);
            Assert.DoesNotContain(60001, session.GetQueue().Keys);

            // An id the site does not know cannot be added, and a title that was just deleted
            // cannot be reordered; both throw QueueException.
            Assert.Throws<QueueException>(() => session.AddToQueue(99999));
            Assert.Throws<QueueException>(() => session.ReorderQueue(60001, 1));
        }
    }
}
