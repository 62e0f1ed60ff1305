/*
 * Holds one configuration value together with its path and item id; the mutation subclass also
 * keeps a segment and forwards CheckCondition to it.
 */
using UnityEngine;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Config.Mutations;

namespace SyleRex.TG.Mediator.Config
{
    public class ConfigurationValueData
    {
		public readonly int ItemId;
		public readonly string Path;
		public readonly ConfigurationData Data;

		public ConfigurationValueData(string path, ConfigurationData data, int itemId)
		{
			ItemId = itemId;
			Path = path;
			Data = data;
		}
	}

    public class MutationValueData : ConfigurationValueData
    {
        private readonly MutationSegment segment;

		/// <summary>
		/// itemId defaults to -1 when no item is given.
		/// </summary>
		public MutationValueData(MutationSegment segment, string path, ConfigurationData data, int itemId = -1) : base(path, data, itemId)
        {
			this.segment = segment;
        }

        public bool CheckCondition()
        {
            return segment.CheckCondition();
        }
    }
}
