using System.Collections.Generic;
using SharedCore;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A start-up booster (bombs, ladybird, rainbow) picked before a level. A click puts the booster
/// in the bag, when the profile holds a charge of it, or takes it out again; the SUBooster
/// object of each booster in the bag spends the charge and leaves the bag when the level starts, and goes when the level ends.
/// </summary>
public class SUBoosterButton : MonoBehaviour, IPointerClickHandler
{
	public static List<string> bag = new List<string>();

	public string boosterName;
	public GameObject selectedMark;
	/// <summary>The booster's object, made when a level starts with the booster in the bag.</summary>
	public GameObject booster;
	GameObject made;

	void Awake()
	{
		Messenger.AddListener(SessionAssistant.Events.OnStartSession, () =>
		{
			if (bag.Contains(boosterName))
				made = Instantiate(booster);
		});
		// The booster's object goes with the level it was made for, out of play at once.
		Messenger.AddListener<LevelData>(SessionAssistant.Events.OnLevelCleanup, level =>
		{
			if (made)
			{
				made.SetActive(false);
				Destroy(made);
			}
		});
	}

	void OnEnable()
	{
		Refresh();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (bag.Contains(boosterName))
		{
			bag.Remove(boosterName);
		}
		else if (MonoService<ProfileAssistant>.Instance.LocalProfile[boosterName] > 0)
		{
			bag.Add(boosterName);
		}
		Refresh();
	}

	void Refresh()
	{
		if (selectedMark)
		{
			selectedMark.SetActive(bag.Contains(boosterName));
		}
	}
}
