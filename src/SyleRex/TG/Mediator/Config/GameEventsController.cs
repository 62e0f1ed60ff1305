/*
 * Specialises the generic config-item loading controller for game events by supplying the config
 * list, folder paths, participation file and "events" path it uses. It also lets the player join
 * or leave an event, which updates the stored participation record and saves it.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Config.Models.GameEvents;
using SyleRex.TG.Core;

namespace SyleRex.TG.Mediator.Config
{
	public class GameEventsController : BaseConfigItemsLoadingController<GameEvent, GameEventDescription>
	{
		public GameEventsController(bool autoEnrolling) : base(autoEnrolling) { }

		protected override List<string> configInfo => ConfigLoadingInfo.Events;
		protected override string preparingFolderPath => TGFilesPaths.PreparingEventsFolder;
		protected override string currentFolderPath => TGFilesPaths.CurrentEventsFolder;
		protected override string oldFolderPath => TGFilesPaths.OldEventsFolder;
		protected override string participationPath => TGFilesPaths.GameEventsParticipation;
		protected override string path => "events";

		public void ChangePaticipation(GameEvent gameEvent, bool participation)
		{
			// Acts only on a real change: joining from NOT_PARTICIPATE or leaving from
			// PARTICIPATE. Any other state, or a repeated request, does nothing.
			if ((gameEvent.Participation == ParticipationEnum.NOT_PARTICIPATE && participation) ||
				(gameEvent.Participation == ParticipationEnum.PARTICIPATE && participation == false))
			{
				if (participation)
				{
					AddItem(gameEvent);
				}
				else
				{
					// ClearItem is null here, so leaving only updates participation.
					ClearItem?.Invoke(gameEvent.Id);
				}
				participations[gameEvent.Id].Participation =
					participation ? ParticipationEnum.PARTICIPATE : ParticipationEnum.NOT_PARTICIPATE;
				gameEvent.LoadParticipation(participations[gameEvent.Id]);
				participationPersistence.Save(participations);
			}
		}
		protected override Action<GameEvent> AddItem =>
			(gameEvent) => { gameEvent.InitializeValues(); };

		protected override Action<int> ClearItem => null; 
	}
}
