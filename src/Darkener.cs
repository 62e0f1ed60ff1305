using UnityEngine;
using System.Collections;
using SharedCore;
using System;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class Darkener : MonoBehaviour 
{
	public bool DebugActivateDarkener = false;
	public GameObject DarkenerRootObject;
	public GameObject DarkenerBackgroundObject;
	public GameObject ClearBackgroundObject;
	public Transform Ui_Parent;
	public Camera UI_camera;
	public Camera myCam;
    public Transform UI;
    private Camera myCam3Dparent;
	public RectTransform tutorialArrow;
	public GameObject tutorialOffset;
	public Animator tutorialArrowAnimator;
	private Camera myCam3D;
	public static Darkener m;

	private bool isActive = false;
	private Coroutine pointAtCoroutine;

	public string DebugPointAt;
	[Range(0,360)]
	public float DebugPointAngle;
	[Range(-100,100)]
	public float DebugPointOffset;
	private bool oldActive;

	public string HiLightLayerName = "Hilight";

	void Awake()
	{
		m = this;
	}
	// Use this for initialization
	void Start() 
	{
		if(!myCam)
		{
			Debug.LogError("Darkener is missing ref to its camera, 'UI_CameraDark' fix please !");
		}

		if(!UI)
		{
			Debug.LogError("Darkener is missing ref to UI fix please !");
		}

		if(!myCam)
		{
			Debug.LogError("Darkener is missing ref to its camera, 'UI_CameraDark' fix please !");
		}
		
		if(!UI_camera)
		{
			Debug.LogError("Darkener is missing ref to UiCamera, fix please !");
		}
				
		if(!DarkenerRootObject)
		{
			Debug.LogError("Darkener is missing ref to DarkenerRootObject, fix please !");
		}

		if(!DarkenerBackgroundObject)
		{
			Debug.LogError("Darkener is missing ref to DarkenerBackgroundObject, fix please !");
		}
		tutorialArrow.gameObject.SetActive(false);
	    DarkenerRootObject.SetActive(false);
		DarkenerBackgroundObject.SetActive(false);
		ClearBackgroundObject.SetActive(false);
	}
    
    public void OnEnable()
    {
		tutorialArrow.gameObject.SetActive(false);
        SharedCore.Messenger.AddListener<bool>("EditMode", EditListener);
        SharedCore.Messenger.AddListener<bool>("IsPlaying", PlayListener);
        SharedCore.Messenger.AddListener("ToolsMenuRefresh", ToolsMenuRefresh);
    }

    public void OnDisable()
    {
		tutorialArrow.gameObject.SetActive(false);
        SharedCore.Messenger.RemoveListener<bool>("EditMode", EditListener);
        SharedCore.Messenger.RemoveListener<bool>("IsPlaying", PlayListener);
        SharedCore.Messenger.RemoveListener("ToolsMenuRefresh", ToolsMenuRefresh);
        ActivateDarkener(false);
    }

    void ToolsMenuRefresh()
    {
        if (!IsActive) { return; }
		DismissPointer ();
        ActivateDarkener(false);
    }

    void EditListener(bool isEditing)
    {
        if (!isEditing || !IsActive) { return; }
		DismissPointer ();
        ActivateDarkener(false);
    }

    void PlayListener(bool isPlaying)
    {
        if (isPlaying || !IsActive) { return; }
		DismissPointer ();
        ActivateDarkener(false);
    }

    public bool IsActive
    {
        get { return isActive; }
    }

	public void ActivateInputBlocker()
	{
		ClearBackgroundObject.SetActive(true);
		transform.position = UI.position;
		transform.rotation = UI.rotation;
	}

	public void DeactivateInputBlocker()
	{
		ClearBackgroundObject.SetActive(false);
	}

	public void ActivateDarkener(bool acti) 
	{
		isActive = acti;
		if(acti && DebugActivateDarkener)
		{
			clearHiLights ();
		}
		DebugActivateDarkener = oldActive = acti;
		if(acti)
		{
			DarkenerRootObject.SetActive(true);
			DarkenerBackgroundObject.SetActive(true);
			myCam.gameObject.SetActive(true);
			transform.position = UI.position;
			transform.rotation = UI.rotation;

			// Event upstream on active.
			SharedCore.Messenger.Broadcast<bool>("ActivateDarkener", true);
		}
		else
		{
			// Activation is false. Do some cleanup.
			clearHiLights ();
			if(myCam)
			{
				myCam.gameObject.SetActive(false);
			}
			
			if(myCam3D)
			{
				Destroy(myCam3D.gameObject);
			}
			myCam3D = null;

			if(DarkenerRootObject)
			{
				DarkenerRootObject.SetActive(false);
			}

			if(DarkenerBackgroundObject)
			{
				DarkenerBackgroundObject.SetActive(false);
			}

			if(ClearBackgroundObject != null)
			{
				ClearBackgroundObject.SetActive(false);
			}
			else
			{
				Debug.LogWarning("Darkener ClearBackgroundObject == null");
			}
		}
	}
    public void Set3dCam(Camera Camera3d)
    {
        myCam3Dparent=Camera3d;
    }
	public void ConditionallySetup3DCamera()
	{
		if (myCam3D) {return;}//just use existing one
		Setup3DcamClone ();
		
	}
    void Setup3DcamClone()
    {
        if (myCam3D ){  Destroy(myCam3D);  myCam3D = null; }
		if (myCam3Dparent)
        {

            GameObject go = new GameObject();
            myCam3D = go.AddComponent<Camera>();

             Update3DcamPos();
             myCam3D.orthographic = myCam3Dparent.orthographic;
             myCam3D.fieldOfView = myCam3Dparent.fieldOfView;
             myCam3D.farClipPlane = myCam3Dparent.farClipPlane;
             myCam3D.nearClipPlane = myCam3Dparent.nearClipPlane;
             myCam3D.name = "Camera_3D_Darkener";
            myCam3D.gameObject.AddComponent<UnityEngine.EventSystems.Physics2DRaycaster>();//for finding hit colliders on 3d cam
            Camera cam = myCam3D.GetComponentInChildren<Camera>();

            cam.cullingMask = 1 << LayerMask.NameToLayer(HiLightLayerName);
            cam.clearFlags = CameraClearFlags.Nothing;
            cam.depth = 90;
            myCam3D.transform.SetParent( myCam3Dparent.transform);
            myCam3D.transform.localPosition = Vector3.zero;
       }
        else
        {
            Debug.LogError("Darkener missing 3D camera, call Set3dCam() before trying to hi-Light a 3D object");
        }
    }
	public GameObject hiLightObject(string objName)
	{
		if(string.IsNullOrEmpty(objName))
		{
			return null;
		}
        GameObject go = GameObject.Find(objName);
		if (go) {
			hiLightObject(go);
		}
		else
		{
			Debug.LogWarning("hiLightObject, could not find "+objName);
		}
		return go;
	}
	public void hiLightObject(GameObject obj)
    {
		UnDarkenerParent pt = obj.GetOrAddComponent<UnDarkenerParent>();
		pt.ApplyHighlight();
	}
    void clearHiLights()
	{
		DismissPointer ();
		SharedCore.Messenger.Broadcast<bool>("ActivateDarkener", false);
	}

	public void PointAt(GameObject obj, float angle, float offset)
	{
		CancelPointAtCoroutine();
		if (!obj) {tutorialArrow.gameObject.SetActive(false);}
		hiLightObject(obj);
		pointAtCoroutine = StartCoroutine(PointAtAfterDelay(obj, angle, offset));
	}
	public void PointAt(string objectName, float angle, float offset)
	{
		CancelPointAtCoroutine();
		var obj = hiLightObject(objectName);
		if (!obj) {tutorialArrow.gameObject.SetActive(false);}
		pointAtCoroutine = StartCoroutine(PointAtAfterDelay(obj, angle, offset));
	}

	private void PointAtImplementation(GameObject obj, float angle, float offset)
	{
		tutorialArrow.gameObject.SetActive(true);
		tutorialArrow.transform.rotation = Quaternion.Euler (new Vector3(0,0,angle));
		Vector3 vp;
		var uiRect = obj.GetComponent<RectTransform> ();
		if (uiRect) 
		{
			// ui elements
			var r = uiRect.GetScreenRect();

			var interceptRect = MathExtensions.EdgeAtAngle(r, angle-90);
			vp = UI_camera.ScreenToViewportPoint (interceptRect);
			// flipp Y to compensate for non-camera related viewport space
			vp.y = 1f - vp.y;
		} 
		else 
		{
			// gameworld collider objects...
			var bc = obj.GetComponentInChildren<BoxCollider> ();
			var bounds = (bc) ? bc.bounds : obj.GetCombinedBounds();
			// get 2d info from 3d coords
			var min = myCam3Dparent.WorldToViewportPoint(bounds.center + new Vector3 (-bounds.extents.x, -bounds.extents.y, 0));
			var max = myCam3Dparent.WorldToViewportPoint(bounds.center + new Vector3 (bounds.extents.x, bounds.extents.y, 0));
			var r = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
			vp = MathExtensions.EdgeAtAngle(r, -angle+90);
		}

		vp.x = Mathf.Clamp01 (vp.x);
		vp.y = Mathf.Clamp01 (vp.y);

		tutorialArrow.anchorMin = vp;
		tutorialArrow.anchorMax = vp;
		tutorialOffset.transform.localPosition  = new Vector3(0,offset,0);
	}

	System.Collections.IEnumerator PointAtAfterDelay (GameObject obj, float angle, float offset)
	{
		yield return null;
		tutorialArrowAnimator.SetBool ("Active", true);
		while(obj)
		{
			PointAtImplementation (obj, angle, offset);
			yield return null;
		}
	}
	private void CancelPointAtCoroutine()
	{
		if(pointAtCoroutine != null)
		{
			StopCoroutine (pointAtCoroutine);
		}
		pointAtCoroutine = null;
	}

	void DismissPointer()
	{
		CancelPointAtCoroutine ();
		if(tutorialArrowAnimator.isActiveAndEnabled)
		{
			tutorialArrowAnimator.SetBool ("Active", false);
		}
	}
	
	// Update is called once per frame
	void Update() 
	{
	}

    private void Update3DcamPos()
    { 
        myCam3D.transform.position=myCam3Dparent.transform.position;
        myCam3D.transform.rotation = myCam3Dparent.transform.rotation;
    }
}
