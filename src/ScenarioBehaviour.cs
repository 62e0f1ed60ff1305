using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// What a scenario step does, as a component under the CutSceneManager (CutSceneManager.GetAction
/// finds or adds it and sets cutSceneManager).
/// </summary>
public abstract class ScenarioBehaviour : MonoBehaviour
{
	[NonSerialized]
	public CutSceneManager cutSceneManager;

	public abstract IEnumerator Run(ScenarioData input);
}
