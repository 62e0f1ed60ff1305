using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyleRex.TG.Tools
{
	/// <summary>
	/// Runs actions queued from any thread on the main thread, in queue order, in the next frame's
	/// Update of a hidden object that lives across scenes.
	/// </summary>
	public class MainThreadDispatcher : MonoBehaviour
	{
		private static readonly Queue<Action> queue = new Queue<Action>();
		private static MainThreadDispatcher instance;

		public static void Enqueue(Action action)
		{
			lock (queue)
			{
				queue.Enqueue(action);
				if (instance == null)
				{
					var holder = new GameObject("MainThreadDispatcher");
					DontDestroyOnLoad(holder);
					instance = holder.AddComponent<MainThreadDispatcher>();
				}
			}
		}

		private void Update()
		{
			Action[] due;
			lock (queue)
			{
				due = queue.ToArray();
				queue.Clear();
			}
			foreach (var action in due)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
