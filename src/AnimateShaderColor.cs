/*
 * Drives a colour property by lerping between startColor and endColor with a periodic wave of
 * time, using the same material-picking step as AnimateShader. Time advances by timeScalar per
 * second, so at a scalar of 1 one wave cycle lasts one second.
 */
using UnityEngine;

public class AnimateShaderColor : MonoBehaviour {

	public string propertyName = "_TintCol";
	public typeCurve curve;
	public Material mat;
	public Color startColor;
	public Color endColor;
	public float timeOffset;
	public float timeScalar = 1;
	public bool useClonedMaterial = true;
	float time;
	[Range(-1, 1)] public float waveShift;

	public enum typeCurve { sinWave, squareWave }

	// Use this for initialization
	void Start () {
	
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
		
		time += Time.deltaTime * timeScalar;
		
		if(mat == null)
			return;
		
		float lerpValue = 0;
		
		switch( curve )
		{
		default:
		case typeCurve.sinWave:
			// Time in cycles times 360 degrees, turned into radians: a time plus offset of 0.25
			// gives sin(90°) = 1.
			lerpValue = Mathf.Sin( (time + timeOffset) * 360 * Mathf.Deg2Rad);
			// waveShift is doubled here, so at 0.5 the sine is lifted by 1 and clamped, holding
			// the colour at endColor for half of each cycle. The next line maps -1..1 onto 0..1.
			lerpValue = Mathf.Clamp( lerpValue + (waveShift*2), -1, 1); //shift it up to 50%
			lerpValue = (lerpValue+1)*0.5f;
			break;
		case typeCurve.squareWave:
			lerpValue = Mathf.Sin( (time + timeOffset) * 360 * Mathf.Deg2Rad);
			lerpValue = Mathf.Clamp( lerpValue + waveShift, -1, 1); //shift it up to 50%
			// The square wave picks endColor while the shifted sine is positive, so a positive
			// waveShift widens that part of the cycle.
			lerpValue = lerpValue > 0 ? 1 : 0;
			break;
			
		}
		
		Color col = Color.Lerp( startColor, endColor, lerpValue );
		
		mat.SetColor(propertyName, col);
	}


	
}
