/*
 * Shows only the TargetDisplay children that report a target, and hides the container image when
 * none are shown. It refreshes on enable and whenever a board is created. Children are gathered
 * once in Awake, inactive ones included, so hidden targets can reappear later.
 */
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using UnityEngine.UI;

public class ColorTargetBar : MonoBehaviour
{
	private List<TargetDisplay> targets;

	public Image containerImage;

	protected void Awake()
	{
		targets = gameObject.GetComponentsInChildren<TargetDisplay>(true).ToList();
		Messenger.AddListener<Board>(Board.OnBoardCreated, UpdateForBoard);
	}

	protected void OnDestroy()
	{
		Messenger.RemoveListener<Board>(Board.OnBoardCreated, UpdateForBoard);
	}

	private void UpdateForBoard(Board newBoard)
	{
		UpdateTargetVisibility();
	}

	private void OnEnable()
	{
		UpdateTargetVisibility();
	}

	/// <summary>
	/// Without an active board nothing changes.
	/// </summary>
	public void UpdateTargetVisibility()
	{
		if (!Board.Active)
		{
			return;
		}
		int shown = 0;
		foreach (TargetDisplay target in targets)
		{
			target.gameObject.SetActive(false);
			if (target.HasTarget())
			{
				shown++;
				target.gameObject.SetActive(true);
			}
		}
		if (containerImage != null)
		{
			containerImage.enabled = (shown > 0);
		}
	}
}
