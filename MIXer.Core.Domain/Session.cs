using System;

namespace MIXer.Core.Domain
{
    /// <summary>
    /// One session of an event and the address of its video.
    /// </summary>
    public class Session
    {
        public string Title { get; set; }

        public string Abstract { get; set; }

        public Uri VideoUrl { get; set; }

        public string EventCode { get; set; }

        public string SessionCode { get; set; }
    }
}
