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
        /// <summary>
        /// The id of the series that this movie is an entry of; empty for a whole title.
        /// </summary>
        public string parentID;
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
