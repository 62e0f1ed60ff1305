using UnityEngine;

/// <summary>
/// Idle bobbing: while enabled the object swings around its starting local position by Amplitude,
/// Frequency times a second.
/// </summary>
public class ObjectMove : MonoBehaviour
{
    public Vector3 Amplitude = new Vector3(0f, 0.1f, 0f);
    public float Frequency = 0.5f;

    private Vector3 _start;
    private float _time;

    void Awake()
    {
        _start = transform.localPosition;
    }

    void Update()
    {
        _time += Time.deltaTime;
        transform.localPosition = _start + Amplitude * Mathf.Sin(_time * Frequency * 2f * (float)System.Math.PI);
    }
}
