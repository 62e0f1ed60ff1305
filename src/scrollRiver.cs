/*
 * Scrolls a texture offset at xSpeed and ySpeed per second and also sets a float shader property,
 * named by xOffsetName, that cycles from 0 to 1 at xOffsetSpeed. When no material is set, Start
 * takes the first child renderer's material. If that renderer has several materials, it uses the
 * one whose name contains that material's name. Otherwise it assigns a new copy. OnDisable sets
 * the texture offset back to zero.
 */
using UnityEngine;

public class scrollRiver : MonoBehaviour {

	public Material mat;
	public float xSpeed = 0;
	public float ySpeed = 0.25f;
	public string textureName = "_MainTex";
	public bool useClonedMaterial = true;
	public float xOffsetSpeed = 0.1f;
	public string xOffsetName = "_ScrollOffset";

	Vector2 offset;
	float xOffset = 0;

	void OnDisable(){
		if(mat != null && string.IsNullOrEmpty(textureName) == false )
			mat.SetTextureOffset(textureName, Vector2.zero );
	}

	void Start(){
		offset = Vector2.zero;
		if(mat == null)
			mat = base.gameObject.GetComponentInChildren<Renderer>().material;

		if(useClonedMaterial){
			Renderer rend = base.gameObject.GetComponentInChildren<Renderer>();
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

		xOffset += xOffsetSpeed * Time.deltaTime;
		if(xOffset > 1f)
			xOffset -= 1f;
		if(xOffset < 0f)
			xOffset += 1f;

		if(mat == null)
        {
			return;
		}
		
		if(string.IsNullOrEmpty(xOffsetName) == false)
			mat.SetFloat(xOffsetName, xOffset );

		if(string.IsNullOrEmpty(textureName) == false)
			mat.SetTextureOffset(textureName, offset );

		offset.x += xSpeed * Time.deltaTime;
		offset.y += ySpeed * Time.deltaTime;
		if(offset.x > 1f)
			offset.x -= 1f;
		if(offset.x < 0f)
			offset.x += 1f;

		// The y offset wraps at 9 rather than 1, so 9.2 becomes 0.2.
		float maxTime = 9;
		if(offset.y > maxTime)
			offset.y -= maxTime;
		if(offset.y < 0f)
			offset.y += maxTime;
	}
}
