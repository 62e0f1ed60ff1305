/*
 * Serializable identifier set: one primary id plus any additional identifiers.
 */
using System;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Model.Responses.Vortex
{
    [Serializable]
    public class AllPrimaryIds : ModelBase
    {
        public AllPrimaryIds()
        {
            additionalIdentifiers = new List<string>();
        }

        /// <summary>
        /// Splits the list, so ["a","b","c"] gives id "a" and additionalIdentifiers ["b","c"], and
        /// a one-item list gives an empty list. An empty list throws ArgumentOutOfRangeException at
        /// identifiers[0].
        /// </summary>
        public AllPrimaryIds(List<string> identifiers)
        {
            id = identifiers[0];
            if (identifiers.Count > 1)
            {
                additionalIdentifiers = identifiers.GetRange(1, identifiers.Count - 1);
            }
            else
            {
                additionalIdentifiers = new List<string>();
            }
        }

        /// <summary>
        /// Stores the given list reference as is.
        /// </summary>
        public AllPrimaryIds(string id, List<string> additionalIdentifiers)
        {
            this.id = id;
            this.additionalIdentifiers = additionalIdentifiers;
        }

        public string id { get; set; }
        public List<string> additionalIdentifiers { get; set; }
    }
}
