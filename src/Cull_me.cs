/*
 * Holds a cull transform and radius; Awake falls back to this object's own transform when none is
 * set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Cull_me : MonoBehaviour
{
    public Transform CullTransform;
    public float CullRadius = 5.0f;

    void Awake()
    {
        if (CullTransform == null) { CullTransform = gameObject.transform; }
    }

    void Start()
    {
    }

}
