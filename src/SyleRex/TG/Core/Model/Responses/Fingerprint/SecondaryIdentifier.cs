using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Tools;

namespace SyleRex.TG.Core.Model.Responses.Fingerprint
{
    /// <summary>
    /// Вторичный идентификатор.
    /// </summary>
    [Serializable]
    public class SecondaryIdentifier : ModelBase
    {
        /// <summary>
        /// Тип вторичного идентификатора.
        /// </summary>
        [JsonIgnore] public readonly SecondaryIdType Type;

        /// <summary>
        /// Сам идентификатор.
        /// </summary>
        [JsonIgnore] public readonly string Id;

        /// <summary>
        /// Конструктор с полным id.
        /// </summary>
        /// <param name="fullId">Полный id в формате "type:&lt;id&gt;"</param>
        public SecondaryIdentifier(string fullId)
        {
            // The string is split on ':'. The part before the first ':' is read as the type and
            // the second part as the id. For example, "abc:42" gives Id "42". Data stays null in
            // this constructor.
            FullId = fullId;
            // A string with no ':' makes args[1] throw IndexOutOfRangeException. With extra
            // colons, as in "abc:4:2", Id is "4" while FullId keeps the whole string.
            var args = fullId.Split(':');
            Type = args[0].FromDescription<SecondaryIdType>();
            Id = args[1];
        }

        /// <summary>
        /// Конструктор с отдельными параметрами.
        /// </summary>
        /// <param name="type">Тип идентификатора</param>
        /// <param name="id">Id идентификатора</param>
        /// <param name="idMeta">Объект с произвольными метаданными по вторичному идентификатору</param>
        public SecondaryIdentifier(SecondaryIdType type, string id, JObject idMeta = null)
        {
            Type = type;
            Id = id;
            // The type prefix is lowercased. For example, the description "Abc" with id "42" gives
            // "abc:42".
            FullId = string.Format("{0}:{1}", type.ToDescription().ToLower(), id);
            // Null meta becomes an empty JObject, so Data.Meta is never null from this
            // constructor.
            Data = new SecondaryIdData {Meta = idMeta ?? new JObject()};
        }

        /// <summary>
        /// Полное название вторичного идентификатора.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string FullId { get; set; }

        /// <summary>
        /// Дополнительная информация по идентификатору.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public SecondaryIdData Data { get; set; }
    }
}
