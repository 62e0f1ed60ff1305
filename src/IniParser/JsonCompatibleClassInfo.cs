using System.Collections.Generic;

using Newtonsoft.Json;

namespace IniParser
{
    /// <summary>
    /// Represents a class to be parsed into Json format. It consists of a name and a <see cref="Dictionary<string, JsonCompatibleFieldInfo>" />
    /// representing the ordered set of fields.
    /// </summary>
    [JsonObject]
    public class JsonCompatibleClassInfo
    {
        /// <summary>
        /// The name of this class.
        /// </summary>
        public string ClassName;

        /// <summary>
        /// The field of data related to this class.
        /// </summary>
        public Dictionary<string, JsonCompatibleFieldInfo> Fields;

        /// <summary>
        /// Fields is keyed by field name, and JSON lacking Fields still yields an empty dictionary.
        /// ClassName holds the section name.
        /// </summary>
        public JsonCompatibleClassInfo()
        {
            Fields = new Dictionary<string, JsonCompatibleFieldInfo>();
        }
    }
}
