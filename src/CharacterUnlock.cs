/*
 * Shows a character intro popup when the map avatar arrives at a level listed in appearLevel. The
 * AvatarArrived message runs checkCharacterUnlock, which stores the matching index in showLevel.
 * doCharIntro then starts a coroutine that opens the intro page, loads that character's prefab
 * from Resources and places an instance under UIparent. showingIntro stays true until
 * OnIntroMenuClosed clears it and gives input back to the map.
 */
using System;
using System.Collections;
using UnityEngine;

public class CharacterUnlock : MonoBehaviour
{
	public static CharacterUnlock instance;

	public GameObject UIparent;

	public string UIAssistantname = "CharacterIntro";

	public string UIprefabName = "CharacterIntroContents";

	public string LazyPath = "OnDemandCharacterIntroUI";

	/// <summary>
	/// characterNames and appearLevel are parallel arrays: one index pairs a prefab name with the
	/// level that reveals it.
	/// </summary>
	public string[] characterNames;

	public int[] appearLevel;

	/// <summary>
	/// Index into both arrays, set by checkCharacterUnlock; -1 means no intro is pending.
	/// </summary>
	private int showLevel = -1;

	[HideInInspector]
	public bool showingIntro;

	private GameObject oldContent;

	private void Start()
	{
		instance = this;
	}

	protected void OnEnable()
	{
		SharedCore.Messenger.AddListener(MapAvatarsAssistant.AvatarArrived, avatarArrived);
	}

	protected void OnDisable()
	{
		SharedCore.Messenger.RemoveListener(MapAvatarsAssistant.AvatarArrived, avatarArrived);
	}

	public void avatarArrived()
	{
		checkCharacterUnlock();
	}

	/// <summary>
	/// Does nothing unless checkCharacterUnlock found a match beforehand; always returns null.
	/// </summary>
	public Action doCharIntro()
	{
		if (showLevel >= 0)
		{
			StartCoroutine(loadAndShowCharIntro(showLevel));
		}
		return null;
	}

	public bool checkCharacterUnlock(int lev = -1)
	{
		// A negative lev means the profile's MaxLevel is used. For example, appearLevel {5, 12}
		// with MaxLevel 12 gives showLevel 1, and 7 gives -1. With duplicate levels IndexOf picks
		// the first.
		showLevel = Array.IndexOf(appearLevel, (lev < 0) ? MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel : lev);
		return showLevel >= 0;
	}

	private IEnumerator loadAndShowCharIntro(int showLevel)
	{
		Debug.Log("CharacterUnlock loadAndShowCharIntro() lev=" + appearLevel[showLevel] + "  char=" + characterNames[showLevel]);
		showingIntro = true;
		// Drops the previous instance so only one intro is parented at a time.
		if (oldContent != null)
		{
			UnityEngine.Object.Destroy(oldContent);
			oldContent = null;
		}
		yield return new WaitForSeconds(0.5f);
		MonoService<UIAssistant>.Instance.ShowPage(UIAssistantname);
		// Each failure path hides the page and calls OnIntroMenuClosed so map input is restored
		// rather than left disabled.
		if (UIparent == null)
		{
			Debug.LogError("UIparent not assigned,... " + UIAssistantname);
			MonoService<UIAssistant>.Instance.HidePopup(UIAssistantname, false);
			OnIntroMenuClosed();
			yield break;
		}
		GameObject toCreate = null;
		// The path is LazyPath, a slash, then the character name, resolved inside a Resources
		// folder.
		string file = LazyPath + "/" + characterNames[showLevel];
		toCreate = (GameObject)Resources.Load(file);
		if (toCreate == null)
		{
			Debug.LogError("Couldn't load character intro Ui prefab from :-" + file);
			MonoService<UIAssistant>.Instance.HidePopup(UIAssistantname, false);
			OnIntroMenuClosed();
			yield break;
		}
		if (toCreate == null)
		{
			Debug.LogError("Couldn't load intro content prefab");
			MonoService<UIAssistant>.Instance.HidePopup(UIAssistantname, false);
			OnIntroMenuClosed();
			yield break;
		}
		GameObject content = null;
		content = (GameObject)UnityEngine.Object.Instantiate((UnityEngine.Object)toCreate, UIparent.transform.position, Quaternion.identity);
		if (content == null)
		{
			Debug.LogError("Couldn't create character intro prefab");
			MonoService<UIAssistant>.Instance.HidePopup(UIAssistantname, false);
			OnIntroMenuClosed();
			yield break;
		}
		// Passing false keeps the prefab's local layout under the UI parent; the local position is
		// then zeroed to centre it.
		content.transform.SetParent(UIparent.transform, false);
		content.transform.localPosition = Vector3.zero;
		content.SetActive(true);
		// The prefab must contain a CharacterIntroUI somewhere in its children for Init to run.
		content.GetComponentInChildren<CharacterIntroUI>().Init();
		oldContent = content;
		yield return null;
		showingIntro = true;
		Debug.Log("CharacterUnlock loadAndShowCharIntro() EXIT OK" + showLevel);
		yield break;
	}

	/// <summary>
	/// Runs when the intro closes and on every load failure; it re-enables map input and shows the
	/// level start.
	/// </summary>
	public void OnIntroMenuClosed()
	{
		Debug.Log("CharacterUnlock OnIntroMenuClosed() Do Cleanup OK");
		showingIntro = false;
		MapAvatarsAssistant.Instance.DisableUserInput(false);
		MapAvatarsAssistant.Instance.DisplayLevelStart();
		if (oldContent != null)
		{
		}
	}
}
