using UnityEngine;

public class scrollMaterialStepped : MonoBehaviour {

	public Material mat;
	public float uStep = 0.25f;
	public float vStep = 0;
	public string textureName = "_MainTex";
	public float intervalTime = 1;
	public float timeOffset = 0; // used to separate the flags representing different things in league map
	public bool clampUV = true;
	public bool useClonedMaterial = false;

	Vector2 offset;
	float currTime = 0;

	void Start(){
		offset = Vector2.zero;
		if(mat == null)
			mat = base.gameObject.GetComponentInChildren<Renderer>().material;

		// The first step waits intervalTime plus timeOffset, so 1 and 0.5 give 1.5 seconds, then
		// one step every 1 second.
		currTime = intervalTime + timeOffset;
		
		if(useClonedMaterial){
			Renderer rend = base.gameObject.GetComponentInChildren<Renderer>();
			// With several materials it reuses the first whose name contains mat.name instead of
			// making a copy.
			if (rend != null && rend.materials.Length > 1) {	// In case we are attached to a character!

				Material[] mats = rend.materials;
				foreach (Material m in mats)
				if (m.name.Contains (mat.name)) {
					mat = m;
					return;
				}
				rend.materials = mats; // I am not sure if we need to do this if we are only referencing?
			} else {
				if (rend != null) {
					rend.material = new Material (mat); 
					mat = rend.material;
				}
			}
		}
	}
	
	void Update () {
		
		if(mat == null)
			return;
		
		currTime -= Time.deltaTime;
		
		if(currTime > 0)
			return;
		
		// Resetting rather than adding drops leftover time, so at most one step happens per frame.
		currTime = intervalTime;
		
		offset.x += uStep;
		offset.y += vStep;
		
		if(clampUV){
			if(offset.x > 1f)
				offset.x -= 1f;
			if(offset.x < 0f)
				offset.x += 1f;
			if(offset.y > 1f)
				offset.y -= 1f;
			if(offset.y < 0f)
				offset.y += 1f;
		}
		
		mat.SetTextureOffset(textureName, offset); 
	}
}
