using UnityEngine;

/// <summary>
/// Moves the map camera by touch: one finger drags the map (the ground point under the finger
/// stays under it) within DragBounds, two fingers pinch the camera's depth between
/// MaxZoomOutDepth and MaxZoomInDepth. MapCamera reads the drag and zoom state to run its region
/// and zoom transitions, and may shake the camera.
/// </summary>
public class TouchCamera : MonoBehaviour
{
    public static TouchCamera main;

    public Camera Camera;
    /// <summary>The map's ground: the z = 0 plane.</summary>
    public Plane _groundPlane = new Plane(-Vector3.forward, Vector3.zero);

    public bool AllowPan = true;
    public bool AllowZoom = true;
    /// <summary>Where the camera may be dragged to (x, y); an empty box means no limit.</summary>
    public Bounds DragBounds;
    public float MaxZoomOutDepth;
    public float MaxZoomInDepth;
    /// <summary>Depth change per screen pixel of pinch.</summary>
    public float PinchSpeed = 0.02f;
    /// <summary>Shown at a region's edge while the map is pushed against it.</summary>
    public GameObject MapSeparator;

    /// <summary>x is -1 or +1 while the drag is pinned at the left or right bound, else 0.</summary>
    [HideInInspector]
    public Vector3 dragBoundPos;

    public bool ZoomStarted { get; private set; }
    /// <summary>+1 while pinching in (closer), -1 while pinching out.</summary>
    public float ZoomDir { get; private set; }

    bool _dragging;
    Vector3 _dragAnchor;
    Vector3 _accumulatedDrag;
    float _pinchDistance;

    float _shakeTime, _shakeLength;
    Vector3 _shakePower, _shakeFrequency, _shakeOffset;

    void Awake()
    {
        main = this;
        if (!Camera)
        {
            Camera = GetComponent<Camera>();
        }
    }

    void Update()
    {
        transform.position -= _shakeOffset;
        if (Input.touchCount >= 2)
        {
            _dragging = false;
            Pinch(Input.GetTouch(0), Input.GetTouch(1));
        }
        else
        {
            ZoomStarted = false;
            _pinchDistance = 0;
            if (Input.touchCount == 1)
            {
                Drag(Input.GetTouch(0));
            }
            else
            {
                _dragging = false;
            }
        }
        Shake();
    }

    void Drag(Touch touch)
    {
        Vector3 ground;
        if (!AllowPan || touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled || !GroundPoint(touch.position, out ground))
        {
            _dragging = false;
            return;
        }
        if (!_dragging)
        {
            _dragging = true;
            _dragAnchor = ground;
            _accumulatedDrag = Vector3.zero;
            return;
        }
        var move = _dragAnchor - ground + _accumulatedDrag;
        move.z = 0;
        _accumulatedDrag = Vector3.zero;
        var target = transform.position + move;
        dragBoundPos = Vector3.zero;
        if (DragBounds.size.x > 0 || DragBounds.size.y > 0)
        {
            var clamped = new Vector3(Mathf.Clamp(target.x, DragBounds.min.x, DragBounds.max.x), Mathf.Clamp(target.y, DragBounds.min.y, DragBounds.max.y), target.z);
            if (target.x < DragBounds.min.x)
                dragBoundPos.x = -1;
            else if (target.x > DragBounds.max.x)
                dragBoundPos.x = 1;
            target = clamped;
        }
        transform.position = target;
    }

    void Pinch(Touch a, Touch b)
    {
        float distance = Vector2.Distance(a.position, b.position);
        if (!AllowZoom || _pinchDistance <= 0)
        {
            _pinchDistance = distance;
            return;
        }
        float delta = distance - _pinchDistance;
        _pinchDistance = distance;
        if (delta == 0)
            return;
        ZoomStarted = true;
        ZoomDir = Mathf.Sign(delta);
        var position = transform.position;
        position.z = Mathf.Clamp(position.z + delta * PinchSpeed * Mathf.Sign(MaxZoomInDepth - MaxZoomOutDepth),
            Mathf.Min(MaxZoomOutDepth, MaxZoomInDepth), Mathf.Max(MaxZoomOutDepth, MaxZoomInDepth));
        transform.position = position;
    }

    bool GroundPoint(Vector2 screen, out Vector3 point)
    {
        var ray = Camera.ScreenPointToRay(screen);
        float distance;
        point = Vector3.zero;
        if (!_groundPlane.Raycast(ray, out distance))
            return false;
        point = ray.GetPoint(distance);
        return true;
    }

    /// <summary>Moves the drag anchor by an offset the caller applied to the camera, so the drag continues from there.</summary>
    public void accumulateDragTouchOffset(Vector3 offset)
    {
        _accumulatedDrag += offset;
    }

    public void clearAccumulateDrag()
    {
        _accumulatedDrag = Vector3.zero;
        _dragging = false;
    }

    /// <summary>Shows the region separator at the position, sized by how far the map is pushed (push), or hides it.</summary>
    public void setMapSeparator(bool show, float push, Vector3 position)
    {
        if (!MapSeparator)
            return;
        MapSeparator.SetActive(show);
        if (show)
        {
            MapSeparator.transform.position = position;
            MapSeparator.transform.localScale = Vector3.one * Mathf.Clamp01(Mathf.Abs(push));
        }
    }

    /// <summary>A region or zoom transition ended: the next touch starts a new drag.</summary>
    public void TransitionFinished()
    {
        _dragging = false;
        dragBoundPos = Vector3.zero;
        _accumulatedDrag = Vector3.zero;
        ZoomStarted = false;
        setMapSeparator(false, 0, Vector3.zero);
    }

    /// <summary>Shakes the camera for strength seconds, power being the amplitude and length the frequency per axis; it fades out.</summary>
    public void MapCameraShake(float strength, Vector3 power, Vector3 length)
    {
        _shakeLength = strength;
        _shakeTime = 0;
        _shakePower = power;
        _shakeFrequency = length;
    }

    void Shake()
    {
        _shakeOffset = Vector3.zero;
        if (_shakeTime >= _shakeLength)
            return;
        _shakeTime += Time.deltaTime;
        float fade = 1 - Mathf.Clamp01(_shakeTime / _shakeLength);
        float phase = _shakeTime * 2 * (float)System.Math.PI;
        _shakeOffset = fade * new Vector3(_shakePower.x * Mathf.Sin(phase * _shakeFrequency.x),
            _shakePower.y * Mathf.Sin(phase * _shakeFrequency.y), _shakePower.z * Mathf.Sin(phase * _shakeFrequency.z));
        transform.position += _shakeOffset;
    }
}
