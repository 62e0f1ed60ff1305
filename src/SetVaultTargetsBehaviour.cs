/*
 * Stores a deep copy of the scenario's vault coordinates under "VaultTargets" in the cutscene
 * manager's persistent data, then yields once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetVaultTargetsBehaviour : ScenarioBehaviour {
	public override IEnumerator Run (ScenarioData input)
	{
		SetVaultTargetsData data = input as SetVaultTargetsData;
		cutSceneManager.persistentData["VaultTargets"] = data.coordinates.DeepCopy();
		yield return null;
	}
}
