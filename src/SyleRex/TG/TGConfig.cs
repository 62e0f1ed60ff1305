using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Config.Models.Experiments;
using SyleRex.TG.Config.Models.GameEvents;
using SyleRex.TG.Mediator.Config;

namespace SyleRex.TG
{
	/// <summary>
	/// The game's entry to the remote config stack that TGApi.Init starts: values of the app config
	/// (with experiment treatments and mutations applied) and the game events the player is in.
	/// </summary>
	public static class TGConfig
	{
		/// <summary>
		/// Optional checks the game may set: a new config, an experiment or an event is taken only
		/// when its check returns true.
		/// </summary>
		public static Func<JObject, bool> ConfigAvailabilityCustomChecking;
		public static Func<Experiment, bool> ExperimentsAvailabilityCustomChecking;
		public static Func<GameEvent, bool> GameEventAvailabilityCustomChecking;
		public static Action<GameEvent> OnGameEventAutoEnroll;

		public static float GetFloat(string path)
		{
			return ConfigController.Instance.GetFloat(path);
		}

		public static bool GetBool(string path)
		{
			return ConfigController.Instance.GetBool(path);
		}

		public static bool TryGetDouble(string path, out double result)
		{
			return ConfigController.Instance.TryGetDouble(path, out result);
		}

		public static bool TryGetString(string path, out string result)
		{
			return ConfigController.Instance.TryGetString(path, out result);
		}

		public static bool TryGetBool(string path, out bool result)
		{
			return ConfigController.Instance.TryGetBool(path, out result);
		}

		public static bool TryGetBinary(string path, out byte[] result)
		{
			return ConfigController.Instance.TryGetBinary(path, out result);
		}

		/// <summary>
		/// Loaded events the player takes part in: not past their end, started, and drawn in.
		/// </summary>
		public static List<GameEvent> GameEvents
		{
			get
			{
				return ConfigController.GameEvents == null
					? new List<GameEvent>()
					: ConfigController.GameEvents.ItemsList.FindAll(e => e.Participation == ParticipationEnum.PARTICIPATE);
			}
		}

		/// <summary>
		/// Takes in the event bundles downloaded since the start.
		/// </summary>
		public static void CheckGameEventsUpdates()
		{
			ConfigController.GameEvents?.CheckUpdates();
		}
	}
}
