/*
 * Lets callers fill a VortexEvent by readable attribute names, which a static table turns into the
 * event's own keys before SetValue stores the text.
 */
using System.Collections.Generic;
using SyleRex.TG.Core;
using SyleRex.TG.Core.Model.Responses.Vortex;

namespace SyleRex.TG.Mediator
{
	public class AnalyticsEvent : VortexEvent
	{
		/// <summary>
		/// Several names share a key; cart_type, flow_type, progression_status, error_severity and
		/// event_id all map to attr1, so setting two of them writes the same slot.
		/// </summary>
		static Dictionary<string, string> attributes = new Dictionary<string, string>()
		{
			{"event_type", 								"event_type"},
			{"app_version", 							"app_version"},
			{"platform", 								"platform"},
			
			{"cart_type", 								"attr1"},
			{"item_type", 								"attr2"},
			{"item_id", 								"attr3"},
			{"amount", 									"attr4"},
			{"currency", 								"attr5"},
			
			{"flow_type", 								"attr1"},
			{"resource_currency", 						"attr5"},

			{"progression_status", 						"attr1"},
			{"progression01", 							"attr2"},
			{"progression02", 							"attr3"}, 
			{"progression03", 							"attr4"},
			{"progression_value", 						"attr5"},

			{"error_severity", 							"attr1"},
			{"message", 								"attr2"}, 

			{"event_id", 								"attr1"},
			{"design_value", 							"attr2"},

			{"condition", 								"attr2"},
			{"stacktrace", 								"attr3"}
		};

		public void AddAttribute(string arrtibute, object value) {
			// Unknown names are dropped, with a warning only when WarningEnable is set; a null
			// value throws, since ToString is called on it.
			if (!attributes.ContainsKey(arrtibute)) {
				ProtocolPolicy.LogWarning("AnalyticsEvent:: Event attribute {0} does not exist!", arrtibute);
				return;
			}
			SetValue(attributes[arrtibute], value.ToString());
		}
	}
}
