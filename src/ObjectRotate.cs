using UnityEngine;

/// <summary>
/// Idle turning: while isUpdateRotateEnabled the object turns by Speed degrees a second on each
/// axis. BeginRotation keeps the rotation (euler angles) it started with.
/// </summary>
public class ObjectRotate : MonoBehaviour
{
    public bool isUpdateRotateEnabled = true;
    public Vector3 Speed = new Vector3(0f, 10f, 0f);

    [HideInInspector]
    public Vector3 BeginRotation;

    void Awake()
    {
        BeginRotation = transform.eulerAngles;
    }

    void Update()
    {
        if (isUpdateRotateEnabled)
        {
            transform.Rotate(Speed * Time.deltaTime);
        }
    }
}
