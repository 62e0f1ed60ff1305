using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// A path of cubic Bezier curves joined end to end: control points 0..3 make the first curve, 3..6
/// the next, and so on, so the curves' anchors sit on every third point. GetPoint(t) walks the
/// whole path for t from 0 to 1, one equal share of t per curve, and answers in world space. The
/// points can be kept in PlayerPrefs under a key.
/// </summary>
public class BezierSpline : MonoBehaviour
{
    [SerializeField]
    private Vector3[] points = new Vector3[0];

    [SerializeField]
    private bool loop;

    /// <summary>A looped spline's last point is kept on its first.</summary>
    public bool Loop
    {
        get { return loop; }
        set
        {
            loop = value;
            if (value && points.Length > 0)
            {
                SetControlPoint(0, points[0]);
            }
        }
    }

    public int ControlPointCount
    {
        get { return points.Length; }
    }

    public int CurveCount
    {
        get { return points.Length < 4 ? 0 : (points.Length - 1) / 3; }
    }

    public Vector3 GetControlPoint(int index)
    {
        return points[index];
    }

    public void SetControlPoint(int index, Vector3 point)
    {
        points[index] = point;
        if (loop && points.Length > 1)
        {
            if (index == 0)
                points[points.Length - 1] = point;
            else if (index == points.Length - 1)
                points[0] = point;
        }
    }

    public Vector3 GetPoint(float t)
    {
        if (CurveCount == 0)
        {
            return transform.TransformPoint(points.Length > 0 ? points[0] : Vector3.zero);
        }
        int i;
        if (t >= 1f)
        {
            t = 1f;
            i = points.Length - 4;
        }
        else
        {
            t = Mathf.Clamp01(t) * CurveCount;
            i = (int)t;
            t -= i;
            i *= 3;
        }
        float u = 1f - t;
        Vector3 p = u * u * u * points[i] + 3f * u * u * t * points[i + 1] + 3f * u * t * t * points[i + 2] + t * t * t * points[i + 3];
        return transform.TransformPoint(p);
    }

    /// <summary>Back to a single straight curve of four points along x.</summary>
    public void Reset()
    {
        points = new[] { new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(4f, 0f, 0f) };
    }

    /// <summary>Adds a curve continuing straight on from the last point.</summary>
    public void AddCurve()
    {
        if (points.Length == 0)
        {
            Reset();
            return;
        }
        var last = points[points.Length - 1];
        var list = points.ToList();
        for (int k = 1; k <= 3; k++)
        {
            list.Add(last + new Vector3(k, 0f, 0f));
        }
        points = list.ToArray();
        if (loop)
        {
            SetControlPoint(0, points[0]);
        }
    }

    public void Save(string key)
    {
        var text = string.Join(";", points.Select(p => string.Join(",", new[] { p.x, p.y, p.z }.Select(f => f.ToString("R", CultureInfo.InvariantCulture)))));
        PlayerPrefs.SetString(key, (loop ? "loop|" : "|") + text);
        PlayerPrefs.Save();
    }

    /// <summary>Reads points saved under the key; nothing changes when there are none.</summary>
    public void Load(string key)
    {
        if (!PlayerPrefs.HasKey(key))
            return;
        var parts = PlayerPrefs.GetString(key).Split('|');
        var loaded = new List<Vector3>();
        foreach (var p in parts[1].Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            var c = p.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            loaded.Add(new Vector3(c[0], c[1], c[2]));
        }
        points = loaded.ToArray();
        loop = parts[0] == "loop";
    }
}
