using System.Collections;
using UnityEngine;

namespace SyleRex.TG.Mediator.Utils
{
	/// <summary>
	/// Runs the SDK's coroutines on one object that lives across scenes.
	/// </summary>
	public class GlobalCoroutiner : MonoBehaviour
	{
		private static GlobalCoroutiner instance;

		public static void StartGlobalCoroutine(IEnumerator routine)
		{
			if (instance == null)
			{
				var holder = new GameObject("GlobalCoroutiner");
				DontDestroyOnLoad(holder);
				instance = holder.AddComponent<GlobalCoroutiner>();
			}
			instance.StartCoroutine(routine);
		}
	}
}
