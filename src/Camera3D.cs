/*
 * Hands the child camera to the Darkener singleton on start and on each enable, if one exists.
 */
using UnityEngine;

public class Camera3D : MonoBehaviour {

	// Use this for initialization
	void Start () {
		SetCam3D ();
	}
	
	void OnEnable () {
		SetCam3D ();
	}
	void SetCam3D()
	{
		if (Darkener.m)
		{
		        Darkener.m.Set3dCam(GetComponentInChildren<Camera>());
		}
	}
}
