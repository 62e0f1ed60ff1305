/*
 * Maps each speech bubble object to the character whose name it carries.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CharacterSpeechManager : MonoBehaviour {
	public GameObject[] speechBubbles;

	Dictionary<string, GameObject> _speechBubbles = new Dictionary<string, GameObject>();

	void Awake() {
		for (int i = 0; i < speechBubbles.Length; i++) {
			_speechBubbles[speechBubbles[i].name] = speechBubbles[i];
		}
	}

	/// <summary>
	/// Returns the first child of the first bubble named exactly characterName.
	/// </summary>
	public GameObject GetSpeechBubble(string characterName) {
		return speechBubbles.FirstOrDefault(speech => speech.name == characterName).transform.GetChild(0).gameObject;
	}
}
