/*
 * Acts as a single instance: in Awake it records itself as Instance, then initializes regions,
 * avatars and the map camera in that order and zooms to the avatar's region.
 */
using UnityEngine;

public class MapAssistant : MonoBehaviour
{
    private static MapAssistant _instance = null;

    public static MapAssistant Instance {get{return _instance;}}

    public static MapCamera Camera {get{return MapCamera.main;}}

    void Awake()
    {
        _instance = this;
        InitMap();
    } 

    public void InitMap()
    {
        RegionsAssistant.Instance.Init();
        RegionsAssistant.Instance.InitAllRegions();
        MapAvatarsAssistant.Instance.Init();
        Camera.Init();
        Camera.ZoomToAvatarRegion(null);
    }
}
