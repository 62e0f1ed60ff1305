using UnityEngine;

/// <summary>
/// The "meet the buds" screen's character info. Intros the player has seen are kept in the
/// profile by IntroName.
/// </summary>
public class CharacterIntoScreenController : MonoService<CharacterIntoScreenController>
{
	public enum IntroName
	{
	}

	/// <summary>The open character's info panel.</summary>
	public GameObject characterInfoUI;

	/// <summary>Closes the info panel; false while it is still animating (it cannot close yet).</summary>
	public bool CloseCharacterInfoUI()
	{
		if (!characterInfoUI)
			return true;
		var animation = characterInfoUI.GetComponent<Animation>();
		if (animation && animation.isPlaying)
			return false;
		characterInfoUI.SetActive(false);
		return true;
	}
}
