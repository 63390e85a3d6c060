namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents rating data for a movie.
    /// </summary>
    public struct JsonRatingData
    {
        /// <summary>
        /// Each of these rating values is converted to decimal in MovieDetails, so a non-numeric
        /// value throws.
        /// </summary>
        public string rating;
        public string prediction;
        public string custName;
        public string average;
    }
}
