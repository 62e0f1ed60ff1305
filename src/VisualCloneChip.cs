using UnityEngine;

/// <summary>
/// Put on a chip's visual clone to host its flight coroutines. While any clone is alive the
/// session holds off declaring the level lost, since a clone may still land on a goal.
/// </summary>
public class VisualCloneChip : MonoBehaviour
{
	static int _activeClones;

	public static bool IsAnyActions()
	{
		return _activeClones > 0;
	}

	void OnEnable()
	{
		_activeClones++;
	}

	void OnDisable()
	{
		_activeClones--;
	}
}
