/*
 * Holds the summary fields of an experiment as a config item description; IsPastDue compares local
 * time with EndsAt.
 */
using System;
using Newtonsoft.Json;
using SyleRex.TG.Core;

namespace SyleRex.TG.Config.Models.Experiments
{
    [System.Serializable]
    public class ExperimentDescription : IConfigItemDesription
    {
        public int AppID;

        public string FingeprintID;
        public string Name;
        public DateTime StartsAt;
        public DateTime EndsAt;
        public int CreatorID;
        public string Script;
        public string Winner;

        #region Interface realization

        public int ID { get; set; }
        public DateTime UpdatedAt { get; set; }
        #endregion

        /// <summary>
        /// True only when local DateTime.Now is strictly later than EndsAt; DateTime comparison
        /// ignores the Kind of either value.
        /// </summary>
        public bool IsPastDue()
        {
            return DateTime.Now > EndsAt;
        }

    }
}
