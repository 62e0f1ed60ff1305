// Stand-in for I2 Localization (I2.Loc): Localize puts the translation of its term into the text component of its
// object when enabled or asked; the callbacks of LocalizeEvent (wired like the inspector's) may change
// MainTranslation before it is shown.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		// The translation being applied, open to the callbacks while they run.
		public static string MainTranslation;

		public bool AlwaysForceLocalize;
		public UnityEvent LocalizeEvent = new UnityEvent();

		string term = string.Empty, lastTerm;

		public string Term { get => term; set => term = value; }

		void OnEnable() => OnLocalize(false);

		public void SetTerm(string primary, string secondary)
		{
			if (!string.IsNullOrEmpty(primary)) term = primary;
			OnLocalize(true);
		}

		public void OnLocalize(bool Force)
		{
			if (!Force && (!enabled || !gameObject.activeInHierarchy)) return;
			if (string.IsNullOrEmpty(term)) return;
			if (!Force && !AlwaysForceLocalize && term == lastTerm) return;
			lastTerm = term;

			MainTranslation = LocalizationManager.GetTermTranslation(term);
			LocalizeEvent.Invoke();

			var tmp = GetComponent<TMP_Text>();
			if (tmp) tmp.text = MainTranslation;
			var text = GetComponent<Text>();
			if (text) text.text = MainTranslation;
		}
	}
}
