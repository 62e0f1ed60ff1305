using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace SharedCore
{
	/// <summary>
	/// Named events with 0 to 3 typed arguments. All listeners of one event take the same argument
	/// types; adding or broadcasting with other types throws. A broadcast with no listener does
	/// nothing. A listener removed during a broadcast still gets that broadcast.
	/// </summary>
	public static class Messenger
	{
		private static readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();
		private static readonly HashSet<string> permanentMessages = new HashSet<string>();

		/// <summary>
		/// Listeners of a permanent event are kept when a scene replaces the loaded ones.
		/// </summary>
		public static void MarkAsPermanent(string eventType)
		{
			permanentMessages.Add(eventType);
		}

		static Messenger()
		{
			SceneManager.sceneLoaded += (scene, mode) => OnSceneLoaded(mode);
		}

		// A single-mode load destroys the old scenes' objects, so their listeners go with them.
		private static void OnSceneLoaded(LoadSceneMode mode)
		{
			if (mode != LoadSceneMode.Single)
			{
				return;
			}
			foreach (var eventType in eventTable.Keys.Where(e => !permanentMessages.Contains(e)).ToList())
			{
				eventTable.Remove(eventType);
			}
		}

		private static void Add(string eventType, Delegate handler)
		{
			Delegate current;
			eventTable.TryGetValue(eventType, out current);
			eventTable[eventType] = Delegate.Combine(current, handler);
		}

		private static void Remove(string eventType, Delegate handler)
		{
			Delegate current;
			if (!eventTable.TryGetValue(eventType, out current))
			{
				return;
			}
			current = Delegate.Remove(current, handler);
			if (current == null)
			{
				eventTable.Remove(eventType);
			}
			else
			{
				eventTable[eventType] = current;
			}
		}

		private static D Listeners<D>(string eventType) where D : Delegate
		{
			Delegate current;
			eventTable.TryGetValue(eventType, out current);
			return (D)current;
		}

		public static void AddListener(string eventType, Action handler) { Add(eventType, handler); }
		public static void AddListener<T>(string eventType, Action<T> handler) { Add(eventType, handler); }
		public static void AddListener<T, U>(string eventType, Action<T, U> handler) { Add(eventType, handler); }

		public static void RemoveListener(string eventType, Action handler) { Remove(eventType, handler); }
		public static void RemoveListener<T>(string eventType, Action<T> handler) { Remove(eventType, handler); }
		public static void RemoveListener<T, U>(string eventType, Action<T, U> handler) { Remove(eventType, handler); }

		public static void Broadcast(string eventType) { Listeners<Action>(eventType)?.Invoke(); }
		public static void Broadcast<T>(string eventType, T arg1) { Listeners<Action<T>>(eventType)?.Invoke(arg1); }
		public static void Broadcast<T, U>(string eventType, T arg1, U arg2) { Listeners<Action<T, U>>(eventType)?.Invoke(arg1, arg2); }
		public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3) { Listeners<Action<T, U, V>>(eventType)?.Invoke(arg1, arg2, arg3); }
	}
}
