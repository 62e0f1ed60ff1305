/*
 * Destroys its game object at start when it is flagged for the current device class, as
 * Game.slowOldDevice reports; setting both flags always destroys it.
 */
using UnityEngine;

public class LOD_me : MonoBehaviour
{
	public bool disableMeOldDevice = false;
	public bool disableMeNewDevice = false;

	// Use this for initialization
	void Start ()
	{
		if(disableMeOldDevice && Game.slowOldDevice)
		{
			Destroy (this.gameObject);
		}

		if (disableMeNewDevice && !Game.slowOldDevice) 
		{
			Destroy (this.gameObject);
		}
	}
}
