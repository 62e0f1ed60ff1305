/*
 * Picks up the RegionMarkerList on the same object on Awake, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SplineTools : MonoBehaviour
{
    [HideInInspector]
    public RegionMarkerList Markers;
    GameObject SplineGO;
    private string _splineDataPath;

    void Awake()
    {
        Markers = GetComponent<RegionMarkerList>();
    }

}
