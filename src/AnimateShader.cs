/*
 * Writes a float to a named shader property each frame. The value is either a running clock scaled
 * by timeScalar or a value set from outside, and it goes to a per-object material when
 * useClonedMaterial is set.
 */
using UnityEngine;

public class AnimateShader : MonoBehaviour {

	public string propertyName = "_time";
	public Material mat;
	public float valueToSend;
	public bool useClonedMaterial = true;
	public bool sendTime = true;
	public float timeScalar = 1;

	float oldValue = -1;
	

	// Use this for initialization
	void Start () {
	
		// When the renderer has several materials, the one whose name contains mat's name becomes
		// the target. Otherwise a new material built from mat replaces the single one.
		if( useClonedMaterial )	
		{
			Renderer mr = gameObject.GetComponentInChildren<Renderer>();
			
			if(mr != null && mr.materials.Length > 1)
			{
				Material[] materialAr = mr.materials;
				
				foreach(Material m in materialAr)
				{
					if(m.name.Contains(mat.name))
						mat = m;
				}
						
				mr.materials = materialAr;
			}
			else
			{
				if(mr!=null)
				{
					mr.material = new Material(mat);
					mat = mr.material;
					mr.material = mat;
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(sendTime)
			valueToSend += Time.deltaTime * timeScalar;
		else if(valueToSend == oldValue)
			return;
		
		oldValue = valueToSend;
		
		
		if(mat == null)
			return;
		
		mat.SetFloat(propertyName, valueToSend);
	
	}
	
	
}
