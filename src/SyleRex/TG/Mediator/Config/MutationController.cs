/*
 * Turns mutations into flat path/value entries, each tied to the segment whose condition controls
 * it. SetMutations initialises every segment with the context getter and builds the entries.
 * GetValue returns the first entry for a path whose condition holds, and RecalculateAllMutation
 * asks every segment to refresh its condition.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Config.Context;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Config.Mutations;
using SyleRex.TG.Core;
using SyleRex.TG.Tools;

namespace SyleRex.TG.Mediator.Config
{
	public class MutationController
	{
		private List<Mutation> mutations = new List<Mutation>();
		private readonly List<MutationValueData> mutationValues = new List<MutationValueData>();
		private IContextGetter contextGetter;

		public MutationController(IContextGetter context)
		{
			contextGetter = context;
		}

		#region Debug

		public void LogInfo()
		{
			foreach (var mutation in mutations)
			{
				ProtocolPolicy.LogInfo("Mutation| Segments [{0}]", mutation.Segments.Count);
			}
		}

		#endregion

		public ConfigurationData GetValue(string path)
		{
			// Entries are checked in build order (mutation, then segment, then value), so the
			// earliest match wins. Returns null when none match.
			foreach (var data in mutationValues)
			{
				if (data.Path == path)
				{
					if (data.CheckCondition())
					{
						return data.Data;
					}
				}
			}

			return null;
		}

		public void RecalculateAllMutation()
		{
			foreach (var mutation in mutations)
			{
				foreach (var segment in mutation.Segments)
				{
					segment.RefreshCondition();
				}
			}
		}

		public void SetMutations(List<Mutation> mutations)
		{
			// Clears both lists first, so entries from earlier mutations do not linger.
			Clear();
			this.mutations.AddRange(mutations);

			foreach (var mutation in this.mutations)
			{
				foreach (var segment in mutation.Segments)
				{
					segment.Init(contextGetter, mutation.ComputeMode);
					foreach (var mutationValue in segment.Values)
					{
						var dataValue = new ConfigurationData()
						{
							Type = mutationValue.Type,
							Value = mutationValue.Value
						};

						// With no mutation path, the relative path is used alone. Otherwise the
						// two are joined with a dot, each first normalised by
						// GetValidJsonDataPath.
						string fullPath = string.IsNullOrEmpty(mutation.Path)
							? mutationValue.RelativePath.GetValidJsonDataPath()
							: mutation.Path.GetValidJsonDataPath() +
							  '.' + mutationValue.RelativePath.GetValidJsonDataPath();

						MutationValueData mutationValueData = new MutationValueData(segment, fullPath, dataValue);
						mutationValues.Add(mutationValueData);
					}
				}
			}
		}

		public void Clear()
		{
			mutations.Clear();
			mutationValues.Clear();
		}
	}
}
