namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents a person in the netflix database.
    /// </summary>
    public class Person
    {
        protected int id;
        protected string name = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="Person"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        public Person(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        #region Properties

        /// <summary>
        /// Gets the id of the person.
        /// </summary>
        public int ID
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the name of the person.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the Url for the person.
        /// </summary>
        public string Url
        {
            // The URL is built from the id only; the name is not used.
            get { return "http://www.netflix.com/RoleDisplay?personid=" + id.ToString(); }
        }
        #endregion
    }
}
