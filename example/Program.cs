// One short example of the libraries in use: the NetFlix client on the stand-in site, then, given a
// feed URI and an event code, the sessions of that event's feed downloaded with their MD5.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Torteno.Utilities.NetFlixAPI;
using MIXer.Ch9;
using MIXer.Core.Domain;
using Stubs;
using Torteno.Utilities;

using (NetflixSite site = new NetflixSite())
{
    NetFlixSession netflix = new NetFlixSession(site.Data.Account.Email, site.Data.Account.Password, false);
    Console.WriteLine("Signed in as " + site.Data.Account.Email);
    Console.WriteLine("Disc queue: " + string.Join(", ", netflix.MovieQueueList.Values.Select(m => m.Title)));

    var found = netflix.FindMovies("harbor");
    Console.WriteLine("Search for \"harbor\": " + string.Join(", ", found.Values.Select(m => m.Title)));
    Console.WriteLine("Genres: " + netflix.GenreList.Count);

    // First with a predicate throws InvalidOperationException when no found title is missing from
    // the disc queue. Picking one that is not yet queued makes the add show up in the queue
    // printed next.
    var added = found.Values.First(m => !netflix.MovieQueueList.ContainsKey(m.ID));
    netflix.AddToQueue(added.ID);
    Console.WriteLine("Added " + added.Title + "; disc queue: " + string.Join(", ", netflix.MovieQueueList.Values.Select(m => m.Title)));

    netflix.LogOff();
    Console.WriteLine("Logged off");
}

// Without both a feed URI and an event code, the program ends after the NetFlix part.
if (args.Length < 2)
{
    Console.WriteLine("Give a feed URI and an event code to download the event's sessions.");
    return;
}

string folder = Path.Combine(Path.GetTempPath(), "mixer-" + args[1]);
Directory.CreateDirectory(folder);
foreach (Session session in Ch9RssFeed.GetFilesFromFeed(new Uri(args[0]), args[1]).Result)
{
    // The file name is the session code plus the extension of the video's path, with any query
    // left out. For example, code T12 and path /media/t12.wmv give T12.wmv in the event's folder.
    string target = Path.Combine(folder, session.SessionCode + Path.GetExtension(session.VideoUrl.AbsolutePath));
    DownloadFile download = new DownloadFile { Session = session };
    ManualResetEventSlim finished = new ManualResetEventSlim();
    // Progress is printed only while Downloading is true. When Downloading turns false, the event
    // is set, which releases the Wait below, so the sessions download one at a time.
    download.PropertyChanged += (sender, e) =>
    {
        if (e.PropertyName == "Progress" && download.Downloading)
            Console.WriteLine("  " + session.SessionCode + ": " + download.Progress + "%");
        else if (e.PropertyName == "Downloading" && !download.Downloading)
            finished.Set();
    };

    Console.WriteLine(session.Title + " (" + session.EventCode + "/" + session.SessionCode + ") from " + session.VideoUrl);
    download.StartDownloading(target);
    finished.Wait();

    // The file is hashed only when the download reports no error. A 16-byte MD5 prints as 32
    // lowercase hex characters.
    if (download.Error != null)
        Console.WriteLine("  failed: " + download.Error);
    else
        using (FileStream file = File.OpenRead(target))
            Console.WriteLine("  " + target + " MD5 " + Convert.ToHexStringLower(EncryptionUtilities.ComputeMD5CheckSum(file)));
}
