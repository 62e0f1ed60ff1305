/*
 * Scrolls child clouds sideways and wraps them around the camera with randomised height and depth.
 * It also tints their shared material per region and slides them along the camera axis for map
 * zoom transitions. Start wraps each Cloud in a new parent: the parent carries the drift and wrap
 * in world space, while the cloud's local position carries the zoom offset, so the two motions
 * don't overwrite each other. Update does nothing until Start has built the arrays and set
 * initialized. Other code reaches the last started instance through the static m.
 */
using UnityEngine;
using System.Collections;

public class CloudManager : MonoBehaviour {


	public float zLeeway = 3;
	public float yLeeway = 1;

	public float zoomDist = 35;

	public Camera sceneCamera;

	public float xWrap = 15;
	public Vector3 xMoveSpeed = Vector3.right;
	public Cloud [] cloudScript;
	public Transform[] clouds;
	Transform[] parents;
	public Vector3[] homePos;
	bool initialized = false;
	[HideInInspector]
	public static CloudManager m;

	public GameObject rainPrefab;
	public GameObject snowPrefab;
	
	public Color[] regionCloudTint;
	Material cloudMatShared;
	public int region = -1;



	
	IEnumerator Start () 
	{
		m = this;

		// Waits a frame before gathering clouds; Update returns early until then.
		yield return null;
		
		var cs = GetComponentsInChildren<Cloud>();
		clouds = new Transform[cs.Length];
		for (int i = 0; i < cs.Length; ++i)
			clouds[i] = cs[i].transform;
		
		homePos = new Vector3[clouds.Length];
		for(int i=0; i<clouds.Length; i++)
		{
			homePos[i] = clouds[i].position;
		}
	
		parents = new Transform[clouds.Length];
		for(int i=0; i<parents.Length; i++)
		{
			// The parent is placed at the cloud's position, so the cloud's local position starts
			// at zero and zoom offsets are measured from its resting spot.
			GameObject g = new GameObject();
			g.transform.SetParent(transform, worldPositionStays: true);			
			g.transform.position = clouds[i].position;
			g.name = "cloudParent";
			clouds[i].SetParent(g.transform, worldPositionStays: true);			
			parents[i] = g.transform;
		}

		fakeOff = new Vector3[clouds.Length];
		for (int i = 0; i < fakeOff.Length; ++i)
		{
			fakeOff[i] = Vector3.zero; 
		}

		// Only the x drift is used; any y or z set in the inspector is dropped.
		xMoveSpeed.y = 0;
		xMoveSpeed.z = 0;;

		// Every cloud is tinted through the first cloud's shared material, so at least one child
		// Cloud with a MeshRenderer is needed.
		cloudMatShared = clouds[0].GetComponentInChildren<MeshRenderer>().sharedMaterial;

		StartCoroutine( WaitRegionInitTint() );

		if (GamePreloadScene.isFirstAppFlow)
			StartCoroutine(cloudZoom(2));
		
		initialized = true;
	}

	/// <summary>
	/// Waits for RegionsAssistant and then two more frames before reading the camera region and
	/// starting its tint.
	/// </summary>
	IEnumerator WaitRegionInitTint()
	{
		while(RegionsAssistant.Instance == null)
			yield return null;

		yield return null;
		yield return null;

		region = RegionsAssistant.CameraRegion.regionId;
		
		StartCoroutine( TintCloudColor() );
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!initialized)
		{
			return;
		}
		
		for(int i=0; i<clouds.Length; i++)
		{
			parents[i].position += xMoveSpeed * Time.deltaTime;
			
			bool rePosition = false;
			
			var disp = parents[i].position - sceneCamera.transform.position;
			// Wrapping moves the parent by 2·xWrap toward the camera until it is within xWrap.
			// With xWrap 15 and the camera at x 0, a parent at x 16 moves to x -14.
			while( Mathf.Abs(disp.x) > xWrap )
			{
				float checkDir = xWrap * -2 * Mathf.Sign(disp.x);
				parents[i].position += Vector3.right * checkDir;
				disp = parents[i].position - sceneCamera.transform.position;
				rePosition = true;
			}
			
			if(rePosition)
			{
				Vector3 v = parents[i].position;
				
				// A wrapped cloud gets a new y and z near its home values and a fresh yaw of 180
				// ±20 degrees.
				v.z = homePos[i].z + Random.Range(-zLeeway, zLeeway); 
				v.y = homePos[i].y + Random.Range(-yLeeway, yLeeway); 
				
				parents[i].position = v;
				
				clouds[i].rotation = Quaternion.Euler(0, 180 + Random.Range(-20, 20), 0);
			}
		}
	}
	
	public void MapStartedZooming(int zoomingIn)
	{
		StartCoroutine( cloudZoom(zoomingIn) );
	}

	public void MapStartRegionChange(int newRegion)
	{
		// Repeats of the current region are ignored, and ids at or above the tint array length
		// start no tint.
		if( newRegion != region)
		{
			region = newRegion;
			
			if( region < regionCloudTint.Length )
			{
				StartCoroutine( TintCloudColor() );
			}
		}
	}


	IEnumerator TintCloudColor()
	{	
		if(regionCloudTint.Length==0)
			yield break;
		
		float lerp = 0;
		
		Color startCol = cloudMatShared.color;
		Color endColor;
		
		// An out-of-range region snaps the colour to white at once, and the loop then holds it
		// there.
		if(region < 0 || region >= regionCloudTint.Length)
		{
			endColor = startCol = Color.white;
			cloudMatShared.color = endColor;
		}
		else
			endColor= regionCloudTint[region];
		
		
		while( lerp <= 1 )
		{
			cloudMatShared.color = Color.Lerp(startCol, endColor, lerp);
			
			// lerp rises by 2 per second, so a tint change takes about half a second.
			lerp += Time.deltaTime * 2;
			
			
			for(int i=0; i<parents.Length; i++)
			{
				clouds[0].GetComponentInChildren<MeshRenderer>().sharedMaterial = cloudMatShared;
			}
			
			yield return null;
		}
		
		cloudMatShared.color = endColor;
		for(int i=0; i<parents.Length; i++)
		{
			clouds[0].GetComponentInChildren<MeshRenderer>().sharedMaterial = cloudMatShared;
		}
		
	}
	
	bool zooming = false;

	/// <summary>
	/// zoomIn 0 runs lerp from 1 down to 0 at mapZoomOutCloudSpeed, bringing clouds from zoomDist
	/// back along the camera's forward axis to rest, and leaves them shown. zoomIn 1 runs from 0 up
	/// to 1 at speed 4, adding sideways offsets, then hides the clouds. Any other value starts at 1
	/// moving upward, so it draws one frame at full offset and then hides them.
	/// </summary>
	IEnumerator cloudZoom(int zoomIn)
	{
		zooming = true;

		foreach (var i in clouds)
			i.gameObject.SetActive(true);
		
		float lerpSpeed = 4.0f;
		
		float lerp = 0;
		float direction = 1;
		
		Vector3 zoomOffset;
		
		if(zoomIn == 0)
		{
			lerp = 1;
			direction = -1;
			zoomOffset = -sceneCamera.transform.forward * zoomDist;
			lerpSpeed = MonoService<Game>.Instance.mapZoomOutCloudSpeed;
		}
		else if(zoomIn == 1)
		{
			lerp = 0;
			direction = 1;
			zoomOffset = -sceneCamera.transform.forward * zoomDist;
			genFakeOffset();
		}
		else
		{
			lerp = 1;
			direction = 1;
			zoomOffset = -sceneCamera.transform.forward * zoomDist;
			lerpSpeed = MonoService<Game>.Instance.mapZoomInCloudSpeed;
		}
		
		
		// The loop stops once lerp leaves 0..1, so the last frame may fall short of the end value;
		// the block after the loop sets the final state.
		while(lerp>=0 && lerp<=1)
		{
			Vector3 localOffset = zoomOffset*lerp;
			
			Vector3 camPos = sceneCamera.transform.position;
			
			for(int i=0; i<parents.Length; i++)
			{
				// fakeOff is scaled by lerp as well, spreading the clouds sideways as they move
				// toward full offset.
				clouds[i].localPosition = localOffset + fakeOff[i] * lerp;
			}
			
			lerp += Time.deltaTime * direction * lerpSpeed;
			yield return null;
		}

		if (zoomIn == 0)
		{
			for (int i = 0; i < parents.Length; ++i)
			{
				fakeOff[i] = Vector3.zero;
				clouds[i].localPosition = Vector3.zero;
			}
		}
		else
		{
			foreach (var i in clouds)
				i.gameObject.SetActive(false);
		}


		zooming = false;
	}

	Vector3[] fakeOff;
	/// <summary>
	/// Pushes each cloud 6 units in x away from the camera, on the side it already sits: a cloud
	/// left of the camera gets -6.
	/// </summary>
	void genFakeOffset()
	{
		Vector3 cp = sceneCamera.transform.position;
		float fakeOffAmount = 6f;

		for (int i = 0; i < fakeOff.Length; ++i)
		{
			fakeOff[i].x = clouds[i].position.x - cp.x;
			fakeOff[i].x = Mathf.Sign(fakeOff[i].x) * fakeOffAmount;
		}
	}
}
