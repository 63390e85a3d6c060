/*
 * Tests the session feed reader and the file download in MIXer. The feed test writes an RSS
 * document to a temp file and reads it with Ch9RssFeed.GetFilesFromFeed, then checks that each
 * enclosure yields its own Session. Download builds a selected DownloadFile and records every
 * PropertyChanged name in a shared list. WaitForEnd polls that list until the download has both
 * started and ended. The download tests copy a local file, fail on a missing source, and cancel
 * partway through a transfer served by Loopback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MIXer.Ch9;
using MIXer.Core.Domain;
using Xunit;

namespace Tests
{
    public class MixerTests
    {
        [Fact]
        public async Task FeedGivesOneSessionPerEnclosure()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, @"<rss version=""2.0""><channel><title>MIX</title><link>http://localhost/</link><description>d</description>
<item><title>Keynote</title><description>Day one</description><guid>http://localhost/Events/MIX/MIX11/KEY01</guid>
<enclosure url=""http://localhost/KEY01.mp4"" length=""1"" type=""video/mp4""/><enclosure url=""http://localhost/KEY01.wmv"" length=""1"" type=""video/x-ms-wmv""/></item>
<item><title>HTML5</title><description>Markup</description><guid isPermaLink=""false"">HTM01</guid><enclosure url=""http://localhost/HTM01.mp4"" length=""1"" type=""video/mp4""/></item>
<item><title>Party</title><description>No video</description><guid>http://localhost/Events/MIX/MIX11/PAR01</guid></item>
</channel></rss>");

            // An absolute temp path gives a file URI, so the feed is read from disk.
            IList<Session> sessions = await Ch9RssFeed.GetFilesFromFeed(new Uri(path), "MIX11");

            // Session codes come from each guid: the last segment of a URL guid (KEY01), or the
            // whole value of a guid with isPermaLink false (HTM01). KEY01 appears twice because it
            // has two enclosures. PAR01 has no enclosure and yields no session.
            Assert.Equal(new[] { "KEY01", "KEY01", "HTM01" }, sessions.Select(s => s.SessionCode));
            Assert.Equal(new[] { "http://localhost/KEY01.mp4", "http://localhost/KEY01.wmv", "http://localhost/HTM01.mp4" }, sessions.Select(s => s.VideoUrl.ToString()));
            Assert.Equal("Keynote", sessions[0].Title);
            // The item's description becomes the Abstract, so sessions[2] (HTM01) has "Markup".
            Assert.Equal("Markup", sessions[2].Abstract);
            Assert.All(sessions, s => Assert.Equal("MIX11", s.EventCode));
        }

        static DownloadFile Download(Uri source, string target, List<string> changes)
        {
            DownloadFile file = new DownloadFile { Session = new Session { VideoUrl = source, EventCode = "MIX11", SessionCode = "KEY01" }, IsSelected = true };
            // The list is locked on every add and every read, because WaitForEnd reads it while
            // the download raises events.
            file.PropertyChanged += (sender, args) => { lock (changes) changes.Add(args.PropertyName); };
            file.StartDownloading(target);
            return file;
        }

        /// <summary>
        /// Waits up to 10 seconds, and the assertion fails if the end of the download is not seen
        /// by then.
        /// </summary>
        static void WaitForEnd(List<string> changes)
        {
            // Downloading is set when the download starts and when it ends, and the end resets Progress after it.
            Assert.True(SpinWait.SpinUntil(() => { lock (changes) return changes.Count(c => c == "Downloading") == 2 && changes.LastIndexOf("Progress") > changes.LastIndexOf("Downloading"); }, 10000));
        }

        [Fact]
        public void DownloadCopiesTheVideoAndReportsIt()
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            // The cast to byte wraps, so the source repeats the values 0 to 255. A byte-for-byte
            // compare of 300000 such bytes catches any chunk written out of place.
            File.WriteAllBytes(source, Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray());
            List<string> changes = new List<string>();

            DownloadFile file = Download(new Uri(source), target, changes);
            WaitForEnd(changes);

            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
            Assert.True(file.Downloaded);
            Assert.False(file.Downloading);
            // A finished download clears IsSelected and resets Progress to 0.
            Assert.False(file.IsSelected);
            Assert.Equal(0, file.Progress);
            Assert.Null(file.Error);
            Assert.Contains("Downloaded", changes);
        }

        [Fact]
        public void MissingSourceSetsErrorAndCancelEndsWithoutOne()
        {
            List<string> changes = new List<string>();
            // A new Guid under the temp directory names a file that does not exist, so the
            // download ends with an Error and without Downloaded.
            DownloadFile missing = Download(new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())), Path.GetTempFileName(), changes);
            WaitForEnd(changes);
            Assert.NotNull(missing.Error);
            Assert.False(missing.Downloaded);

            ManualResetEventSlim release = new ManualResetEventSlim();
            string url = Loopback.Start(context =>
            {
                // Sends a tenth of the file, and the rest once the test has cancelled.
                context.Response.ContentLength64 = 1000000;
                context.Response.OutputStream.Write(new byte[100000], 0, 100000);
                context.Response.OutputStream.Flush();
                // The wait is capped at 10 seconds, so the handler still finishes if release is
                // never set.
                release.Wait(10000);
                context.Response.OutputStream.Write(new byte[900000], 0, 900000);
                context.Response.Close();
            });
            changes = new List<string>();
            DownloadFile running = Download(new Uri(url + "KEY01.mp4"), Path.GetTempFileName(), changes);
            // Progress above zero shows that the first 100000 bytes have arrived, so Cancel falls
            // in the middle of the transfer.
            Assert.True(SpinWait.SpinUntil(() => running.Progress > 0, 10000));
            running.Cancel();
            // The rest of the body is released only after Cancel, so the download cannot finish
            // before it has been told to stop.
            release.Set();
            WaitForEnd(changes);

            Assert.False(running.Downloading);
            Assert.False(running.Downloaded);
            // A cancelled download ends with neither Downloaded nor an Error, unlike the
            // missing-source case above.
            Assert.Null(running.Error);
        }
    }
}
