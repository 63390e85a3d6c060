namespace Torteno.Utilities.NetFlix
{
    /// <summary>
    /// Represents a person record in a netflix JSON response.
    /// </summary>
    public struct JsonPerson
    {
        /// <summary>
        /// Becomes the id used in Person.Url.
        /// </summary>
        public int id;
        public string name;
    }
}
