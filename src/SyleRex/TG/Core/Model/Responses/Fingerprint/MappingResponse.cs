/*
 * A plain string-keyed map to AllPrimaryIds, so the JSON object's own keys become the dictionary
 * keys.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Model.Responses.Vortex;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Fingerprint
{
    [Serializable]
    public class MappingResponse : Dictionary<string, AllPrimaryIds>
    {

    }
}
