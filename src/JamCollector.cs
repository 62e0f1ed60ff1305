/*
 * Collects jam from under a chip by flying it to the "jam" accessory of the current cutscene
 * character. The target is looked up on enable and again whenever an accessory position update is
 * broadcast. During collection the accessory is told the jam is on its way, and the mesh is raised
 * to the SlotFront layer while its old layer is remembered. After the flight the accessory is told
 * of the arrival and the old layer is restored.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public class JamCollector : UnderCollector
{
	public CharacterAccessory CollectionTarget;

	public float UnderFlyToTime = 0.5f;

	private string oldJamLayer = string.Empty;

	protected void OnEnable()
	{
		Messenger.AddListener("CharacterAccessory.PositionUpdated", OnAccessoryPositionUpdated);
		if (MonoService<CutSceneManager>.HasInstance() && MonoService<CutSceneManager>.Instance.CurrentCharacter)
		{
			CollectionTarget = MonoService<CutSceneManager>.Instance.CurrentCharacter.GetAccessory(TargetMethod.Collect, "jam");
		}
	}

	protected void OnDisable()
	{
		Messenger.RemoveListener("CharacterAccessory.PositionUpdated", OnAccessoryPositionUpdated);
	}

	public override IEnumerator PerformUnderCollection()
	{
		// Skipped when no accessory was found or the accessory already expects to be complete.
		if (CollectionTarget && !CollectionTarget.PredictedToBeComplete())
		{
			CollectionTarget.OnUnderOnTheWay(Under);
			sortJamOnTop();
			yield return this.gameObject.FlyTowards(CollectionTarget.CollectionTarget.position, UnderFlyToTime);
			CollectionTarget.OnUnderArrived(Under);
			JamArrived();
		}
	}

	private void sortJamOnTop()
	{
		MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>(true);
		if (meshRenderer != null)
		{
			// The original layer is saved only the first time, so a repeat call does not record
			// SlotFront as the layer to restore.
			if (oldJamLayer == string.Empty)
			{
				oldJamLayer = meshRenderer.sortingLayerName;
			}
			meshRenderer.sortingLayerName = "SlotFront";
			meshRenderer.sortingLayerID = SortingLayer.NameToID("SlotFront");
		}
	}

	private void JamArrived()
	{
		MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>(true);
		if (meshRenderer != null && oldJamLayer != string.Empty)
		{
			meshRenderer.sortingLayerName = oldJamLayer;
		}
	}

	protected void OnAccessoryPositionUpdated()
	{
		CollectionTarget = MonoService<CutSceneManager>.Instance.CurrentCharacter.GetAccessory(TargetMethod.Collect, "jam");
	}
}
