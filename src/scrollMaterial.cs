/*
 * Scrolls a texture's offset on a material at xSpeed and ySpeed units per second, wrapping each
 * component back into the 0 to 1 range. When useClonedMaterial is set, Start gives the renderer a
 * new copy of the material, except when the renderer has more than one material.
 */
using UnityEngine;

public class scrollMaterial : MonoBehaviour {

	public Material mat;
	public float xSpeed = 0.25f;
	public float ySpeed = 0;
	public string textureName = "_MainTex";
	public bool useClonedMaterial = true;

	Vector2 offset;

	void Start(){
		offset = Vector2.zero;
		if(mat == null)
			mat = base.gameObject.GetComponentInChildren<Renderer>().material;

		if(useClonedMaterial){
			Renderer rend = base.gameObject.GetComponentInChildren<Renderer>();
			if(rend != null){
				if(rend.materials.Length > 1) // Just look for the basic transparant in y2 atm.
					return;	// Also forcing material causes error.

				rend.material = new Material(mat); 
				mat = rend.material;
			}
		}
	}

	void Update () {
		if(mat == null)
			return;

		mat.SetTextureOffset(textureName, offset);
		offset.x += xSpeed * Time.deltaTime;
		offset.y += ySpeed * Time.deltaTime;
		// Each wrap moves the value by exactly one, so 1.05 becomes 0.05.
		if(offset.x > 1f)
			offset.x -= 1f;
		if(offset.x < 0f)
			offset.x += 1f;
		if(offset.y > 1f)
			offset.y -= 1f;
		if(offset.y < 0f)
			offset.y += 1f;
	}
}
