/*
 * Keeps a backdrop moving along with the camera at a fraction of the camera's speed. Awake
 * destroys the object unless a Game instance exists with paintedBackdropsOn set, and otherwise
 * destroys skyToReplace. Start finds a camera, first under the "ProCamera" object and then
 * Camera.main, and places the backdrop at the camera plus chaseOffsetXY while keeping its own z.
 * Update then moves it by followCamSpeed times the camera's movement since the last frame.
 */
using UnityEngine;

public class SkyPlane : MonoBehaviour
{
    public Camera mainCamera;
    public Vector3 chaseOffsetXY;
    public GameObject skyToReplace;

    [Range(0.0f, 1.0f)]
    public float followCamSpeed = 0.1f;

    private Vector3 oldCamPos;

    void Awake()
    {
        if (Game.HasInstance())
        {
            if (Game.Instance.paintedBackdropsOn == false)
            {
                Destroy(gameObject);
                return;
            }
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        if (skyToReplace)
        {
            Destroy(skyToReplace);
        }
    }

    void Start()
    {
        if (mainCamera == null)
        {
            GameObject proCamGO = GameObject.Find("ProCamera");

            if (proCamGO != null)
                mainCamera = proCamGO.GetComponentInChildren<Camera>();
        }

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        setSkyPosition();
    }

    void Update()
    {
        if (mainCamera == null)
            return;

        // With followCamSpeed at 0.1, a camera move of 10 units shifts the backdrop by 1 unit; at
        // 1 it moves in step with the camera.
        Vector3 pos = (mainCamera.transform.position - oldCamPos);
        Vector3 offset = pos * followCamSpeed;

        transform.position = transform.position + offset;
        oldCamPos = mainCamera.transform.position;
    }

    void setSkyPosition()
    {
        if (mainCamera != null)
        {
            Vector3 p = mainCamera.transform.position;
            p.x += chaseOffsetXY.x;
            p.y += chaseOffsetXY.y;
            p.z = transform.position.z;
            transform.position = p;
            oldCamPos = mainCamera.transform.position;
        }
    }
}
