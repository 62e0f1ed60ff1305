/*
 * Shows a random praise text with its sound when a swap produces three or more new matches on the
 * active board. The coroutine started on enable loops forever. Each pass compares the match count
 * with the count taken at the last swap and waits for the animation to finish. It then waits for
 * the next SwapEvent and for Utils.WaitFor on CanIWait.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ComboFeedback : MonoBehaviour
{
	[Serializable]
	public class Feedback
	{
		public string text = string.Empty;

		public string audioClipName = string.Empty;
	}

	public static ComboFeedback main;

	private Text text;

	private Animation anim;

	private void Awake()
	{
		// main is overwritten by whichever instance wakes last.
		main = this;
		anim = GetComponent<Animation>();
		text = base.transform.GetComponentInChildren<Text>();
		text.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		StartCoroutine(PlayRoutine());
	}

	private IEnumerator PlayRoutine()
	{
		int last_swap = MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent;
		int last_match_count = Board.Active.Matches.Count;
		while (true)
		{
			// For example, 10 matches at the swap and 13 afterwards gives 3, which triggers
			// feedback.
			if (Board.Active.Matches.Count - last_match_count >= 3)
			{
				Feedback feedback = Utils.GetRandom(MonoService<ProjectParameters>.Instance.feedbacks);
				text.gameObject.SetActive(true);
				text.text = feedback.text;
				anim.Play();
				AudioAssistant.Shot(feedback.audioClipName, 1f, 0);
				while (anim.isPlaying)
				{
					yield return 0;
				}
			}
			text.gameObject.SetActive(false);
			while (MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent <= last_swap)
			{
				yield return 0;
			}
			last_match_count = Board.Active.Matches.Count;
			last_swap = MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent;
			yield return 0;
			yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CanIWait, 0.5f));
		}
	}
}
