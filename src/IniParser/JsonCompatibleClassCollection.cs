using System.Collections.Generic;

using Newtonsoft.Json;

namespace IniParser
{
    /// <summary>
    /// Object representing a collection of <see cref="JsonCompatibleClassInfo" /> objects.
    /// </summary>
    [JsonObject]
    public class JsonCompatibleClassCollection
    {
        /// <summary>
        /// The list of class info items.
        /// </summary>
        public IList<JsonCompatibleClassInfo> ClassInfo;

        /// <summary>
        /// Starting with an empty list means JSON lacking ClassInfo deserializes to an empty list,
        /// not null.
        /// </summary>
        public JsonCompatibleClassCollection()
        {
            ClassInfo = new List<JsonCompatibleClassInfo>();
        }
    }
}
