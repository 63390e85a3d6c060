namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents a response from a call to http://www.netflix.com/QueueReorder
    /// </summary>
    public struct JsonQueueReorderResponse
    {
        /// <summary>
        /// False makes ReorderQueue throw a QueueException.
        /// </summary>
        public bool result;
    }
}
