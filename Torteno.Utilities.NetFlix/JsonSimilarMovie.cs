namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents a movie from the JSON call to www.netflix.com/JSON/AddToQueue.
    /// </summary>
    public struct JsonSimilarMovie
    {
        /// <summary>
        /// Filled only by deserialization of the add-to-queue response; no field here is read
        /// elsewhere in this library.
        /// </summary>
        public bool inQ;
        public int starType;
        public bool recommended;
        public long id;
        public string trkid;
        public string title;
        public string btnType;
        public int rateVal;
    }
}
