namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents a genre from the www.netflix.com/AllGenres page.
    /// </summary>
    public class Genre
    {
        protected int id;
        /// <summary>
        /// Stays zero for genres built with the two-argument constructor, so zero means no parent.
        /// </summary>
        protected int parentID;
        protected string name = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="Genre"/> class.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <param name="name">The name.</param>
        public Genre(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Genre"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="parentID">The parent ID.</param>
        /// <param name="name">The name.</param>
        public Genre(int id, int parentID, string name)
        {
            this.id = id;
            this.parentID = parentID;
            this.name = name;
        }

        #region Properties

        /// <summary>
        /// Gets the ID of the genre.
        /// </summary>
        public int ID
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the ID of the parent genre.
        /// </summary>
        public int ParentID
        {
            get { return parentID; }
        }

        /// <summary>
        /// Gets the name of the genre.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        #endregion
    }
}
