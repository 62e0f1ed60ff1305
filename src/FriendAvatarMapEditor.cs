/*
 * Holds one map region's id and its ordered avatar node transforms; FriendAvatarManager puts node
 * i on level regionId × LevelsOnRegion + 1 + i.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FriendAvatarMapEditor : MonoBehaviour
{
    public int regionId;
    public Transform[] AvatarNodes;
    public bool clickToResetAll;
    public bool clickToDeleteAll;

    public Vector3 MarkerOffset = Vector3.zero;
    Vector3 oldMarkerOffset = Vector3.zero;

    public static int LevelsOnRegion
    {
        get
        {
            return RegionsAssistant.LevelsPerRegion;
        }
    }

    void Start()
    {
       MarkerOffset= oldMarkerOffset = Vector3.zero;
    }

    void Update()
    {
    }

    void WipeOldNodes()
    {
    }

    void ResetNodes()
    {
    }
}
