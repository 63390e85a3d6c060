/*
 * Holds one entry of an AddToQueue response's connections list, with its own similar movies.
 */
namespace Torteno.Utilities.NetFlix
{
    public struct JsonConnection
    {
        public JsonSimilarMovie[] bucketMovies;
        public string prelinktext;
        public string link;
        public string postlinktext;
        public string linktext;
    }
}
