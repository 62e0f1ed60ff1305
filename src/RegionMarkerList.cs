/*
 * Builds a Bezier path through this region's ordered level markers. When no spline is assigned, it
 * creates one on a new object; either way it parents the spline here with an identity local
 * transform, turns looping off, and writes one curve endpoint per marker. CreateNewSpline resets
 * the spline before filling it, while UpdateSplineNodes keeps the existing curves and only moves
 * their endpoints.
 */
using UnityEngine;

[RequireComponent(typeof(SplineTools))]
public class RegionMarkerList : MonoBehaviour
{
    [SerializeField]
    public Transform[] OrderedLevelMarkers;

    [SerializeField]
    [Header("Spline")]
    private BezierSpline _WaySpline;
    private GameObject SplineGO;

    private string _splineDataPath;

    void OnEnable()
    {
        ProfilingHelper.BeginAwake("RegionMarkerList");
        // Key passed to Save and Load, built from this object's name.
        _splineDataPath = "Bezier" + transform.name;
        ProfilingHelper.FinishAwake("RegionMarkerList");
    }

    private void CreateNewSplineIfNeeded()
    {
        if (_WaySpline == null)
        {
            SplineGO = new GameObject("Spline" + transform.name);
            _WaySpline = SplineGO.AddComponent<BezierSpline>();
        }

        if (_WaySpline)
        {
            ResetSplineTransform();
            _WaySpline.Loop = false;
        }
    }

    private void ResetSplineTransform()
    {
        _WaySpline.transform.parent = transform;
        _WaySpline.transform.position = Vector3.zero;
        _WaySpline.transform.localPosition = Vector3.zero;
        _WaySpline.transform.localRotation = Quaternion.identity;
        _WaySpline.transform.localScale = Vector3.one;
    }

    public void CreateNewSpline()
    {
        CreateNewSplineIfNeeded();
        _WaySpline.Reset();
        FillSplineWithPoint();
    }


    public void UpdateSplineNodes()
    {
        CreateNewSplineIfNeeded();
        FillSplineWithPoint();
    }

    // Fill spline with current level markers positions
    private void FillSplineWithPoint()
    {
        if (OrderedLevelMarkers.Length == 0)
            return;

        // need points-1 curves
        while (_WaySpline.CurveCount < OrderedLevelMarkers.Length - 1)
        {
            _WaySpline.AddCurve();
        }
        Transform previous = OrderedLevelMarkers[0];
        for (int i = 1; i < OrderedLevelMarkers.Length; i++)
        {
            // Endpoints sit at every third control-point index: 20 markers need 19 curves and set
            // indices 0, 3, …, 57, leaving the handle points between them as they are.
            _WaySpline.SetControlPoint((i - 1) * 3, previous.localPosition);
            _WaySpline.SetControlPoint(i * 3, OrderedLevelMarkers[i].localPosition);
            previous = OrderedLevelMarkers[i];
        }
    }

    private void SaveSplineLocal()
    {
        _WaySpline.Save(_splineDataPath);
    }

    private void LoadSplineLocal()
    {
        _WaySpline.Load(_splineDataPath);
    }
}
