using UnityEngine;

public class MayaCameraConverter : MonoBehaviour
{
    Camera _camera;

    void Awake()
    {
        _camera = GetComponentInChildren<Camera>();
    }

    /// <summary>
    /// Near clip, far clip and field of view take the x, y and z scales respectively every frame.
    /// </summary>
    void LateUpdate()
    {
        _camera.nearClipPlane = transform.localScale.x;
        _camera.farClipPlane = transform.localScale.y;
        _camera.fieldOfView = transform.localScale.z;
    }
}
