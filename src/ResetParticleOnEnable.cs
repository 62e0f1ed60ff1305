/*
 * Clears and replays all child particle systems each time the object is enabled. The first enable
 * is skipped unless resetOnFirstEnable is set.
 */
using UnityEngine;

public class ResetParticleOnEnable : MonoBehaviour {
    public bool resetOnFirstEnable = false;
    bool first = true;
	// Use this for initialization
	void Start () {
	
	}
	
	void OnEnable()
	{
		if (first && !resetOnFirstEnable) {
			first = false;
			return;
		}

		// first is cleared on both paths, so only the very first enable can ever be skipped.
		first = false;
		resetParticles ();
	}
	void resetParticles(){
		
		UnityEngine.ParticleSystem[] pSystems = GetComponentsInChildren<UnityEngine.ParticleSystem>();
		for(int j=0; j<pSystems.Length; j++)
		{
			pSystems[j].Clear();
			pSystems[j].Play();
		}
	}
}
