/*
 * Reads character enum values from JSON, mapping a null or empty string to ECharacter.None instead
 * of handing it to the standard string-enum converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class ObviLiaExtensions
{
    public class TBCharacterStringEnumConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            if(reader.Value == null || string.IsNullOrEmpty(reader.Value.ToString()))
            {
                return TBCharacter.ECharacter.None;
            }
            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
    }
}
