namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents a response from a call to http://www.netflix.com/JSON/AddToQueue.
    /// </summary>
    public struct JsonAddToQueueResponse
    {
        public JsonSimilarMovie[] similarMovies;
        public JsonConnection[] connections;
        /// <summary>
        /// Its resultCode is the only field AddToQueue reads, with zero taken as success.
        /// </summary>
        public JsonAddedMovie movieAdded;
    }
}
