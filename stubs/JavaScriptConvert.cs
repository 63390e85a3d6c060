// Stand-in: Json.NET's old entry point JavaScriptConvert, which no served Newtonsoft.Json has.
// It holds only the member the code calls and hands on to JsonConvert.
using System;

namespace Newtonsoft.Json
{
    /// <summary>
    /// Stand-in for Json.NET's old JavaScriptConvert class.
    /// </summary>
    public static class JavaScriptConvert
    {
        /// <summary>
        /// Deserializes the JSON text to an object of the given type.
        /// </summary>
        /// <param name="value">The JSON text.</param>
        /// <param name="type">The type of object to create.</param>
        /// <returns>The object read from the JSON text.</returns>
        public static object DeserializeObject(string value, Type type)
        {
            return JsonConvert.DeserializeObject(value, type);
        }
    }
}
