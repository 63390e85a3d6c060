/*
 * Reads an RSS feed on a background task and turns each enclosure of each item into a Session
 * tagged with the given event code and a session code cut from the item's guid. An item with
 * several enclosures yields several sessions sharing its title and abstract.
 */
namespace MIXer.Ch9
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Argotic.Syndication;
    using MIXer.Core.Domain;

    public class Ch9RssFeed
    {
        public static async Task<IList<Session>> GetFilesFromFeed(Uri feed, string eventCode)
        {
            // Creating the feed is synchronous, so StartNew moves that work off the awaiting
            // caller's thread.
            return await Task.Factory.StartNew<IList<Session>>(
                () =>
                {
                    var rssFeed = RssFeed.Create(feed);
                    var results = new List<Session>();

                    foreach (var video in rssFeed.Channel.Items)
                    {
                        // Keeps the text after the last slash, e.g. guid "x/ABC1" gives "ABC1";
                        // with no slash LastIndexOf returns -1, so the whole value is kept.
                        var sessionCode = video.Guid.Value.Substring(
                                               video.Guid.Value.LastIndexOf("/") + 1);

                        if (video.Enclosures != null)
                        {
                            foreach (var enclosure in video.Enclosures)
                            {

                                //Add our info to the videos
                                results.Add(
                                    new MIXer.Core.Domain.Session
                                        {
                                            Abstract = video.Description,
                                            Title = video.Title,
                                            VideoUrl = enclosure.Url,
                                            EventCode = eventCode,
                                            SessionCode = sessionCode
                                        });
                            }
                        }
                    }

                    return results;
                });
        }
    }
}
