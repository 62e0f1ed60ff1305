/*
 * Keeps a flare following the camera with a slight lag and an optional spin, and destroys it when
 * the game's lens flare setting is off. Start finds a camera and places the flare at the camera's
 * x and y plus chaseOffset, keeping the flare's own z. It also records the camera position that
 * Update measures movement from.
 */
using UnityEngine;

public class LensFlareTB : MonoBehaviour
{
	public Camera mainCamera;
	
	public Vector3 chaseOffset;
	public float lagSpeed;

	public float kFakeStretch;
	public float kFakeRotate;

	private Vector3 oldCamPos;

	void Awake()
	{
		if (MonoService<Game>.HasInstance() && !MonoService<Game>.Instance.lensFlaresEnabled)
		{
			Destroy(gameObject);
		}
	}
	void Start ()
	{
		if(mainCamera == null)
		{
			var camRoot = GameObject.Find("ProCamera");
			if (camRoot != null)
			{
				mainCamera = camRoot.GetComponentInChildren<Camera>();
			}
		}
		if(mainCamera == null)
		{
			mainCamera = Camera.main;
		}

		setFlarePosition();
	}
	
	void Update ()
	{
		Vector3 camMove = mainCamera.transform.position - oldCamPos;
		float camMoveMag = camMove.magnitude;

		// The flare moves by the camera's motion times (1 - lagSpeed·dt). With lagSpeed 2 at 60
		// fps it follows about 97% of each move, so it slowly falls behind.
		float scrollFactor = 1f - lagSpeed * Time.deltaTime;
		transform.position += camMove * scrollFactor;

		if (kFakeRotate != 0f)
		{
			// The spin is proportional to how far the camera moved this frame.
			transform.Rotate(Vector3.forward, camMoveMag * kFakeRotate * Time.deltaTime, Space.World);
		}

		oldCamPos = mainCamera.transform.position;
	}
	
	void setFlarePosition()
	{
		if(mainCamera!=null)
		{
			Vector3 vPos = mainCamera.transform.position;
			
			vPos.x += chaseOffset.x;
			vPos.y += chaseOffset.y;
			
			vPos.z = transform.position.z;
			
			transform.position = vPos;

			oldCamPos = mainCamera.transform.position;
		}
	}
}
