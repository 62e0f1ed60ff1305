/*
 * Sets up the base loading controller for experiments with their folder and participation paths,
 * and lets a caller switch an experiment's participation or variant. A change is checked, passed
 * on to ConfigController when an instance exists, written into the shared participations map,
 * applied to the experiment, and then saved.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Config;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Config.Models.Experiments;
using SyleRex.TG.Core;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Mediator.Config
{
	public class ExperimentsController : BaseConfigItemsLoadingController<Experiment, ExperimentDescription>
	{
		public ExperimentsController() : base(false)
		{
		}
	    protected override List<string> configInfo => ConfigLoadingInfo.Experiments;
	    protected override string preparingFolderPath => TGFilesPaths.PreparingExperimentsFolder;
	    protected override string currentFolderPath => TGFilesPaths.CurrentExperimentsFolder;
	    protected override string oldFolderPath => TGFilesPaths.OldExperimentsFolder;
	    protected override string participationPath => TGFilesPaths.ExperimentsParticipation;
	    protected override string path => "experiments";
		
		#region Public
		
		public void ChangePaticipation(Experiment experiment, bool participation, int variant = 0)
		{
			if (participation)
			{
				if (variant < 0)
				{
					ProtocolPolicy.LogWarning("ExperimentsController:: Experiment's " + experiment.Name + " variant is negative.");
					return;
				}

				// GetVariant is called only as an existence check: if it throws, a warning is
				// logged and nothing is changed.
				try
				{
					experiment.GetVariant(variant);
				}
				catch (Exception)
				{
					ProtocolPolicy.LogWarning("ExperimentsController:: Experiment's " + experiment.Name + " variant doesn't exist.");
					return;
				}
			}
			
			// Acts only on a real change: joining while NOT_PARTICIPATE, leaving while PLAY, or
			// joining with a different variant. For example, playing variant 1 and calling with
			// true and 2 passes; calling again with 2 does not.
			if (((experiment.Participation == ParticipationEnum.NOT_PARTICIPATE) && participation) ||
			(((experiment.Participation == ParticipationEnum.PLAY) && !participation) 
			|| (participation && (experiment.Variant != variant))))
			{
				if (participation)
				{
					AddItem?.Invoke(experiment);
				}
				else
				{
					ClearItem?.Invoke(experiment.Id);
				}
				// Leaving stores DONT_PLAY rather than NOT_PARTICIPATE, and the given variant is
				// still written into Data as JSON.
				participations[experiment.Id].Participation = participation ? ParticipationEnum.PLAY : ParticipationEnum.DONT_PLAY;
				var jObject = new JObject { { "Variant", JToken.FromObject(variant) } };
				participations[experiment.Id].Data = jObject.ToString();
				experiment.LoadParticipation(participations[experiment.Id]);
				participationPersistence.Save(participations);
			}
		}
		
		#endregion
		
		#region Protected
		
		/// <summary>
		/// Is null when no ConfigController instance exists, so the ?.Invoke calls skip the
		/// notification, but the participation is still updated and saved.
		/// </summary>
		protected override Action<int> ClearItem => ConfigController.Instance != null ? new Action<int>(ConfigController.RemoveExperiment) : null;

		protected override Action<Experiment> AddItem => ConfigController.Instance != null ? new Action<Experiment>(ConfigController.AddExperiment) : null;
		
		#endregion
	}
}
