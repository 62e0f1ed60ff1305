using Newtonsoft.Json;

namespace IniParser
{
    /// <summary>
    /// Object representing the information about a field because we are really just converting
    /// one to a <see cref="FieldInfo" /> object. It consists of just a value and a description.
    /// </summary>
    [JsonObject]
    public class JsonCompatibleFieldInfo
    {
        /// <summary>
        /// The description of the variable.
        /// </summary>
        public string Comment;

        /// <summary>
        /// The string coinciding to the variable's value.
        /// </summary>
        public string Value;
    }
}
