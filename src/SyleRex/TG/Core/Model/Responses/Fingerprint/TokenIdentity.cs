/*
 * Plain serializable data classes for a token's identity: an expiry value, the bound Identity, the
 * requester, roles, and nested geolocation (IP, city with coordinates and postal code, country).
 */
using System;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Model.Responses.Fingerprint
{
    [Serializable]
    public class TokenIdentity : ModelBase
    {
        public TokenIdentity()
        {
        }

        public int Exp { get; set; }
        public Identity Identity { get; set; }
        public string RequestedBy { get; set; }
        public List<string> Roles { get; set; }
        public GeoData GeoData { get; set; }
    }

    /// <summary>
    /// Unlike TokenIdentity, GeoData and its nested types do not derive from ModelBase and expose
    /// public fields instead of properties.
    /// </summary>
    [Serializable]
    public class GeoData
    {
        public string Ip;
        public CityData City;
        public CountryData Country;

        [Serializable]
        public class CityData
        {
            public string Name;
            public LocationData Location;
            public string PostalCode;

            [Serializable]
            public class LocationData
            {
                /// <summary>
                /// Coordinates are plain doubles with no range check, so any assigned value is kept
                /// as is.
                /// </summary>
                public double Latitude;
                public double Longitude;
            }
        }

        [Serializable]
        public class CountryData
        {
            public string Code;
            public string Name;
        }
    }
}
