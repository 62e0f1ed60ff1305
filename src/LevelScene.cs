using UnityEngine;
using System;

/**
 * <summary>Structure that represents the sceneName and levelId to load</summary>
 * <remarks>A level ULJ-23 has a levelId of 22 (index 0) and a sceneExtention of 23 (the digit after the dash)</remarks>
 */
[Serializable]
public struct LevelScene
{
    /// <summary>
    /// Unity serializes both fields by name, so renaming either loses values saved in assets.
    /// </summary>
    public int levelId;
    public int sceneExtention;
}
