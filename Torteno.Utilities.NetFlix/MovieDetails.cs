/*
 * Turns the string-typed JsonMovieDetails record that Movie.Details fetches into typed values: the
 * id and year become numbers, the three star ratings become decimals, and people become Person
 * objects. All conversion runs once in the constructor, and the properties only return what it
 * stored.
 */
using System;

namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Contains details about a movie.
    /// </summary>
    public class MovieDetails
    {
        protected long movieID;
        protected int year;
        protected decimal averageRating;
        protected decimal predictedRating;
        protected decimal customerRating;
        protected string mpaaRating = "";
        protected string synopsis = "";
        protected string genre = "";
        private Person[] directors;
        private Person[] actors;

        /// <summary>
        /// Initializes a new instance of the <see cref="MovieDetails"/> class.
        /// </summary>
        /// <param name="jsonDetails">The json details.</param>
        public MovieDetails(JsonMovieDetails jsonDetails)
            : base()
        {
            // Convert.ToInt64 gives 0 for a null string but throws FormatException for an empty or
            // non-numeric one; the year and rating conversions below follow the same rule.
            movieID = Convert.ToInt64(jsonDetails.id);
            mpaaRating = jsonDetails.mpaa;
            year = Convert.ToInt32(jsonDetails.year);
            synopsis = jsonDetails.synopsis;
            genre = jsonDetails.genre;
            // Ratings parse with the current culture, so a value such as "3.5" reads as 3.5 only
            // where the decimal separator is a period.
            averageRating = Convert.ToDecimal(jsonDetails.starClarityData.average);
            predictedRating = Convert.ToDecimal(jsonDetails.starClarityData.prediction);
            customerRating = Convert.ToDecimal(jsonDetails.starClarityData.rating);

            // An empty JSON list leaves directors null rather than an empty array, so Directors
            // returns null for a movie with none listed.
            if (jsonDetails.directors.Length > 0)
            {
                directors = new Person[jsonDetails.directors.Length];
                for (int i = 0; i < jsonDetails.directors.Length; i++)
                    directors[i] = new Person(jsonDetails.directors[i].id, jsonDetails.directors[i].name);
            }

            // Same rule: an empty starring list leaves Actors returning null.
            if (jsonDetails.starring.Length > 0)
            {
                actors = new Person[jsonDetails.starring.Length];
                for (int i = 0; i < jsonDetails.starring.Length; i++)
                    actors[i] = new Person(jsonDetails.starring[i].id, jsonDetails.starring[i].name);
            }
        }

        #region Properties

        public string MpaaRating
        {
            get { return mpaaRating; }
        }

        public int Year
        {
            get { return year; }
        }

        public string Synopsis
        {
            get { return synopsis; }
        }

        public string Genre
        {
            get { return genre; }
        }

        public decimal AverageRating
        {
            get { return averageRating; }
        }

        public decimal PredictedRating
        {
            get { return predictedRating; }
        }

        public decimal CustomerRating
        {
            get { return customerRating; }
        }

        public Person[] Directors
        {
            get { return directors; }
        }

        public Person[] Actors
        {
            get { return actors; }
        }

        #endregion
    }
}
