/*
 * Shows the selected level's character sprite on the required Image when the object is enabled. It
 * scans a serialized list of character-to-sprite pairs. Awake caches the Image first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CharacterSwapper : MonoBehaviour
{
	[Serializable]
	public class Character
	{
		public TBCharacter.ECharacter Name;
		public Sprite image;
	}

	public Character[] CharacterList;
	public Dictionary<TBCharacter.ECharacter, Sprite> test;
	private bool filled;
	private Image image;
	private float lastUpdate;

	private void Awake()
	{
		image = GetComponent<Image>();
	}
	private void OnEnable()
	{
		if (Level.Selected == null) {
			Log.Warning("CharacterSwapper: Level.Selected==null, can't show character. Still loading?");
			return;
		}
		Character[] characterList = CharacterList;
		// Every matching entry assigns in turn, so with duplicate names the last wins. If nothing
		// matches, the current sprite stays.
		foreach (Character character in characterList) {
			if (character.Name == Level.Selected.Character) {
				image.sprite = character.image;
			}
		}
	}
}
