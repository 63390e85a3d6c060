namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Contains details about a movie.
    /// </summary>
    public struct JsonMovieDetails
    {
        /// <summary>
        /// Id and year arrive as strings and are converted in the MovieDetails constructor.
        /// </summary>
        public string id;
        public string title;
        public string mpaa;
        public string year;
        public string synopsis;
        public string genre;
        public JsonPerson[] starring;
        public JsonPerson[] directors;
        public int ratedPredictCount;
        public JsonRatingData starClarityData;
    }
}
