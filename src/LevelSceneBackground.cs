/*
 * Maps a level id to a scene name made of ScenePrefix plus a suffix. An explicit LevelToScene
 * entry for the level supplies its sceneExtention. Otherwise the suffix is the region, which, when
 * not passed in, is level / 19, or 0 for levels at or beyond the last available one.
 */
using System.Collections.Generic;

using UnityEngine;

[CreateAssetMenu]
public class LevelSceneBackground : ScriptableObject
{
    public int regionsInGame;

    [SerializeField]
    public List< LevelScene> LevelToScene;

    public string ScenePrefix = "MBL_Scene_";

    public string GetSceneName(int level, int region = -1)
	{
        if (region == -1)
        {
            if (level >= RegionsAssistant.Instance.GetLastAvailableLevelid())
            {
                region = 0;
            }
            else
            {
                // Integer division: level 40 gives region 2, so the name is "MBL_Scene_2" unless
                // LevelToScene overrides it.
                region = level / 19;
            }
        }
        int n = LevelToScene.FindIndex((LevelScene lev) => { return lev.levelId == level; });
        string sceneName;
        if (n >= 0)
        {
            LevelScene ls = LevelToScene[n];
            sceneName = ls.sceneExtention.ToString();
        }
        else
        {
            sceneName = region.ToString();
        } 
        return ScenePrefix + sceneName;
	}
}
