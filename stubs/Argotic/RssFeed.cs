// Stand-in for the Argotic RSS reader (Argotic.Syndication), which no registry serves. It holds
// only the members that MIXer.Ch9 calls and hands parsing on to System.ServiceModel.Syndication.
namespace Argotic.Syndication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel.Syndication;
    using System.Xml;

    /// <summary>
    /// An RSS feed read from an address.
    /// </summary>
    public class RssFeed
    {
        public RssChannel Channel { get; private set; }

        /// <summary>
        /// Reads the feed at the given address (file: or http:).
        /// </summary>
        public static RssFeed Create(Uri source)
        {
            using (XmlReader reader = XmlReader.Create(source.AbsoluteUri))
            {
                SyndicationFeed feed = SyndicationFeed.Load(reader);
                return new RssFeed { Channel = new RssChannel { Items = feed.Items.Select(item => new RssItem(item)).ToList() } };
            }
        }
    }

    /// <summary>
    /// The channel of a feed.
    /// </summary>
    public class RssChannel
    {
        public IEnumerable<RssItem> Items { get; internal set; }
    }

    /// <summary>
    /// One item of a feed.
    /// </summary>
    public class RssItem
    {
        internal RssItem(SyndicationItem item)
        {
            Title = item.Title?.Text;
            Description = item.Summary?.Text ?? (item.Content as TextSyndicationContent)?.Text;
            Guid = new RssGuid { Value = item.Id };
            Enclosures = item.Links.Where(link => link.RelationshipType == "enclosure")
                                   .Select(link => new RssEnclosure { Url = link.Uri }).ToList();
        }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public RssGuid Guid { get; private set; }

        public IEnumerable<RssEnclosure> Enclosures { get; private set; }
    }

    /// <summary>
    /// The guid of an item.
    /// </summary>
    public class RssGuid
    {
        public string Value { get; internal set; }
    }

    /// <summary>
    /// A media file attached to an item.
    /// </summary>
    public class RssEnclosure
    {
        public Uri Url { get; internal set; }
    }
}
