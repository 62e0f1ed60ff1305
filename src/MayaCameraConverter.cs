using UnityEngine;

public class MayaCameraConverter : MonoBehaviour
{
    Camera _camera;

    void Awake()
    {
        _camera = GetComponentInChildren<Camera>();
    }

    /// <summary>
    /// Near clip, far clip and field of view all take the x scale every frame; the y and z scales
    /// are ignored.
    /// </summary>
    void LateUpdate()
    {
        _camera.nearClipPlane = transform.localScale.x;
        _camera.farClipPlane = transform.localScale.x;
        _camera.fieldOfView = transform.localScale.x;
    }
}
