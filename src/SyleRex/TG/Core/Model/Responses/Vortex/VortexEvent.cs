/*
 * Serializable event whose fields are kept in one JSON object, plus a separate model holding an
 * event id.
 */
using System;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Responses.Vortex
{
    [Serializable]
    public class VortexEvent : ModelBase
    {
        public VortexEvent()
        {
            values = new JObject();
        }

        public VortexEvent(JObject values)
        {
            this.values = values;
        }

        /// <summary>
        /// Adds or overwrites the named field; throws if values was set to null.
        /// </summary>
        public void SetValue(string name, JToken value)
        {
            values[name] = value;
        }

        public JObject values { get; set; }
    }
    
    [Serializable]
    public class VortexEventId : ModelBase
    {
        public string id { get; set; }
    }
}
