/*
 * Sweeps a texture's x offset once from uStart to uEnd over xScrollTime seconds and then resets it
 * to uStart. A sweep starts when startSheen is set or when ActivateSheenTrigger is called. setup
 * runs only once, from Start or from the first Update. It clones the material unless the renderer
 * has more than one material.
 */
using UnityEngine;

public class scrollMaterialSheen : MonoBehaviour {

	public float uStart = -1;
	public float uEnd = 1f;
	public float xScrollTime = 1f;
	public Material mat;
	public string textureName = "_AddTex";
	public bool useClonedMaterial = true;
	public bool startSheen = false;

	bool anim = false;
    Vector2 offset;
	float currTime = 0;
	bool setupDone = false;
	bool oldSheen;


	void Start(){
		setup ();
	}

	void setup () {
		if (setupDone)
			return;

		setupDone = true;

		offset = Vector2.zero;
		offset.x = uStart;
		if(mat == null)
			mat = base.gameObject.GetComponentInChildren<MeshRenderer>().material;
		
		if(useClonedMaterial){
			MeshRenderer rend = base.gameObject.GetComponentInChildren<MeshRenderer>();
			if(rend != null){
				if(rend.materials.Length > 1){
					Debug.LogWarning("Warning !!! Sheen Object, has more than 1 material !!" + mat.name);
					return;	// Also forcing material causes error.
				}

			
				rend.material = new Material(mat); 
				mat = rend.material;
				Debug.Log("cloned scrolling sheen material:" + mat.name);
			}
		}
	}
	
	void Update () {
		if (!setupDone)
			setup ();

		if (mat == null) {
			Debug.LogWarning ("sheen missing material!");
			return;
		}

		// If startSheen stays true, each reset is followed by a new sweep on the next frame, so
		// the sheen keeps repeating.
		if (anim == false) {
			if (startSheen)	// if first trigger then anim, else no anim.
				anim = true;
			else
				return;
		} else {
			if (startSheen && (oldSheen == false)) {
				resetSheen ();
				anim = true;
			}
		}

		oldSheen = startSheen;
		// With xScrollTime 1, uStart -1 and uEnd 1, at 0.25 seconds the offset is -0.5.
		float time = (currTime / xScrollTime);
		time = Mathf.Clamp01 (time);
		float newOffset = Mathf.Lerp (uStart, uEnd, time);
		offset.x = newOffset;
		mat.SetTextureOffset(textureName, offset);

		currTime += Time.deltaTime;

		if (currTime > xScrollTime) {
			resetSheen ();		
		}
	}

	public void ActivateSheenTrigger(){
		resetSheen ();
		anim = true;
		oldSheen = true;
	}

	void resetSheen(){
		offset.x = uStart;
		currTime = 0;
		anim = false;
		mat.SetTextureOffset(textureName, offset);
	}
}
