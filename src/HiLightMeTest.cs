using UnityEngine;

public class HiLightMeTest : MonoBehaviour 
{
	public bool hiLightMe;
	public bool removeMe;
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(hiLightMe)
		{
			// Flags are cleared first so each inspector toggle acts only once.
			hiLightMe = false;
			if(Darkener.m)
			{
				Darkener.m.hiLightObject(gameObject);
			}
		}
		if(removeMe)
		{
		    removeMe = false;
            UnDarkenerParent mec =     GetComponent<UnDarkenerParent>();
            if(mec)
			{
				mec.RemoveHighlight(true);
			}
		}
	}
}
