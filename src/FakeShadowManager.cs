using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blob shadows under the character and each of its accessories, made when the character is set
/// up and removed when it goes.
/// </summary>
public class FakeShadowManager : MonoBehaviour
{
	public GameObject shadowPrefab;
	public Vector3 offset = new Vector3(0f, -0.1f, 0f);

	readonly List<GameObject> shadows = new List<GameObject>();

	public void Setup()
	{
		destroyAllShadows();
		if (!shadowPrefab)
			return;
		var character = GetComponentInParent<Character>();
		var casters = new List<Transform> { character ? character.transform : transform.parent };
		if (character)
			foreach (var accessory in character.GetComponentsInChildren<CharacterAccessory>())
				casters.Add(accessory.transform);
		foreach (var caster in casters)
		{
			if (caster)
				shadows.Add((GameObject)Instantiate(shadowPrefab, caster.position + offset, Quaternion.identity, transform));
		}
	}

	public void destroyAllShadows()
	{
		foreach (var shadow in shadows)
		{
			if (shadow)
				Destroy(shadow);
		}
		shadows.Clear();
	}
}
