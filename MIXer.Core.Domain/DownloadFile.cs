/*
 * Tracks one session video download and reports its state to bindings through property-change
 * notifications. StartDownloading attaches one-shot progress and completion handlers to the item's
 * WebClient and begins an asynchronous download to the given path. The completion handler records
 * the failure message or marks the item downloaded, then clears Downloading and Progress. Cancel
 * stops the running download through the same client, which then runs that completion path.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Net;
using System;
using System.ComponentModel;

namespace MIXer.Core.Domain
{
    public class DownloadFile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // The null-conditional call means raising a change with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Shared by every StartDownloading and Cancel call on this item; WebClient rejects a
        /// second download started while one is still running.
        /// </summary>
        private WebClient _webClient = new WebClient();

        public Session Session { get; set; }

        public string OriginalFileName { get; set; }

        private bool _downloading;
        private bool _downloaded;
        private int _progress;
        private string _error;

        private bool _selected;

        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                // Each setter raises its notification on every assignment, even when the value is
                // unchanged.
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Holds the client's 0–100 percentage during a download and is reset to 0 after it ends,
        /// whatever the outcome.
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                NotifyPropertyChanged("Progress");
            }
        }

        public bool Downloaded
        {
            get
            {
                return _downloaded;
            }
            set
            {
                _downloaded = value;
                NotifyPropertyChanged("Downloaded");
            }
        }

        public bool Downloading
        {
            get
            {
                return _downloading;
            }
            set
            {
                _downloading = value;
                NotifyPropertyChanged("Downloading");
            }
        }

        /// <summary>
        /// Keeps the last failure message; a later successful download does not clear it.
        /// </summary>
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                NotifyPropertyChanged("Error");
            }
        }

        public void StartDownloading(string filename)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            // The task's AsyncState is the event code followed by the session code, the same
            // string a successful download sets as its result.
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>(this.Session.EventCode + this.Session.SessionCode);
            CancellationTokenRegistration ctr = cts.Token.Register(_webClient.CancelAsync);

            // Each call's handlers remove themselves when its download completes, so a later call
            // does not run them again.
            AsyncCompletedEventHandler completed = null;
            DownloadProgressChangedEventHandler progressChanged = null;

            _webClient.DownloadFileCompleted += completed = (obj, args) =>
            {
                _webClient.DownloadFileCompleted -= completed;
                _webClient.DownloadProgressChanged -= progressChanged;

                ctr.Dispose();

                // Cancellation is checked first, so a cancelled download sets neither Error nor
                // Downloaded.
                if (args.Cancelled)
                {
                    tcs.TrySetCanceled();
                }
                else if (args.Error != null)
                {
                    Error = args.Error.Message;

                    tcs.TrySetException(args.Error);
                }
                else
                {
                    Downloaded = true;

                    tcs.TrySetResult(this.Session.EventCode + this.Session.SessionCode);
                }

                // These resets run on every outcome, leaving the item ready for another call.
                Downloading = false;
                Progress = 0;
            };

            _webClient.DownloadProgressChanged += progressChanged = (obj, args) =>
            {
                Progress = args.ProgressPercentage;
            };

            // Returns at once; both handlers must already be attached so that no progress or
            // completion event is missed.
            _webClient.DownloadFileAsync(this.Session.VideoUrl, filename, tcs);
            Downloading = true;
            IsSelected = false;
        }

        public void Cancel()
        {
            // If a download is running, its completion handler then runs with Cancelled set.
            _webClient.CancelAsync();
        }
    }
}
