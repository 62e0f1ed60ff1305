/*
 * Layers three sources for each config path: experimentValues, filled from the current variant's
 * treatments of each added experiment, come first; then the mutation controller, when one was
 * given; then the base manager's own values. Experiment entries and files are tagged with the
 * experiment id, so RemoveExperiment drops both together.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Config.Models.Experiments;
using SyleRex.TG.Mediator.Config;
using SyleRex.TG.Tools;

namespace SyleRex.TG.Config
{
	/// <summary>
	/// The app config: a treatment of an experiment the player takes part in comes first, then a
	/// mutation whose condition holds, then the config's own value.
	/// </summary>
	public class ConfigConfigurationDataManager : ConfigurationDataManager
	{
		private readonly MutationController mutations;
		/// <summary>
		/// Kept apart from the base values, so SetConfigValues and ClearConfig leave treatments in
		/// place.
		/// </summary>
		private readonly ValueDataManager experimentValues = new ValueDataManager(new List<ConfigurationValueData>());

		public ConfigConfigurationDataManager(MutationController mutations)
			: base(new ValueDataManager(new List<ConfigurationValueData>()), new ConfigFileDataManager())
		{
			this.mutations = mutations;
		}

		/// <summary>
		/// The cast relies on the constructor passing a ConfigFileDataManager to the base as its
		/// files manager.
		/// </summary>
		private ConfigFileDataManager configFiles => (ConfigFileDataManager)files;

		public override ConfigurationData GetValue(string path)
		{
			// A null from one layer falls through to the next via ??; a path found nowhere gives
			// whatever the base manager returns.
			return experimentValues.Get(path) ?? (mutations != null ? mutations.GetValue(path) : null) ?? base.GetValue(path);
		}

		/// <summary>
		/// Replaces the config's values; system keys ("$version", "$mutations" ...) are not values.
		/// </summary>
		public void SetConfigValues(JObject config)
		{
			values.Clear();
			values.Add(GetDataListFromJToken(config, -1).Where(v => !v.Path.StartsWith(ConfigController.SYSTEM_SYMBOL)));
		}

		public void ClearConfig()
		{
			values.Clear();
			files.Clear();
		}

		public void AddExperiment(Experiment experiment)
		{
			experimentValues.Add(experiment.CurrentVariant.Treatments.Select(t => new ConfigurationValueData(
				t.Path.GetValidJsonDataPath(), new ConfigurationData { Type = t.Type, Value = t.Value }, experiment.Id)));
			// Files are optional; an experiment without any adds only its treatment values.
			if (experiment.Files != null)
			{
				foreach (KeyValuePair<string, string> file in experiment.Files)
				{
					configFiles.AddExperimentFile(file.Key, file.Value, experiment.Id);
				}
			}
		}

		public void RemoveExperiment(int id)
		{
			experimentValues.Remove(id);
			configFiles.RemoveExperiment(id);
		}

		public void AddExperimentFile(string location, string path, int id)
		{
			configFiles.AddExperimentFile(location, path, id);
		}

		public void RemoveExperimentFile(string location, int id)
		{
			configFiles.RemoveExperimentFile(location, id);
		}

		public void RemoveExperimentFiles(int id)
		{
			configFiles.RemoveExperiment(id);
		}
	}
}
