/*
 * Holds the movieAdded record of a queue-add JSON response, as carried inside
 * JsonAddToQueueResponse.
 */
namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents a movie that was added to the queue.
    /// </summary>
    public struct JsonAddedMovie
    {
        public int mediaType;
        public string fulfillment;
        public long id;
        public bool recommended;
        public string availability;
        public string title;
        public string instruction;
        public string buttonId;
        /// <summary>
        /// NetFlixSession.AddToQueue throws QueueException with this value whenever it is not 0.
        /// </summary>
        public int resultCode;
        public string trkid;
        public string entryLocation;
        public string feedback;
        public string media;
        public bool movetop;
        public bool remove;
    }
}
