// Part of the stand-in for the web site the NetFlix clients call (see NetflixSite.cs): the site's state, read from site.json.
using System.Collections.Generic;

namespace Stubs
{
    /// <summary>
    /// The state of the stand-in site, as its data file holds it.
    /// </summary>
    public class SiteData
    {
        public AccountData Account { get; set; }
        public List<GenreData> Genres { get; set; }
        /// <summary>Person names by id.</summary>
        public Dictionary<int, string> People { get; set; }
        public List<TitleData> Titles { get; set; }
        public List<long> DiscQueue { get; set; }
        public List<long> InstantQueue { get; set; }
        public List<long> AtHome { get; set; }
        public List<long> Shipped { get; set; }
        public List<long> Received { get; set; }
        /// <summary>Named lists of title ids.</summary>
        public Dictionary<string, List<long>> Lists { get; set; }
        /// <summary>The bitrates every watchable title streams at.</summary>
        public List<int> Bitrates { get; set; }
    }

    /// <summary>
    /// The one member account.
    /// </summary>
    public class AccountData
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string RssId { get; set; }
        /// <summary>The member's own ratings by title id.</summary>
        public Dictionary<long, decimal> Ratings { get; set; }
    }

    /// <summary>
    /// A genre and its sub-genres.
    /// </summary>
    public class GenreData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<GenreData> SubGenres { get; set; } = new List<GenreData>();
    }

    /// <summary>
    /// A title; a series has entries.
    /// </summary>
    public class TitleData
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public int Year { get; set; }
        public string Mpaa { get; set; }
        public string Synopsis { get; set; }
        public int Genre { get; set; }
        public decimal Rating { get; set; }
        public decimal Predicted { get; set; }
        public List<int> Directors { get; set; }
        public List<int> Actors { get; set; }
        public bool WatchNow { get; set; }
        public List<EntryData> Entries { get; set; } = new List<EntryData>();
    }

    /// <summary>
    /// One entry of a series.
    /// </summary>
    public class EntryData
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public int Length { get; set; }
    }
}
