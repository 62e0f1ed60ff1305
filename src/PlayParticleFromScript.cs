/*
 * Clears and replays all child particle systems on the next Update after PlayFromScriptNextUpdate
 * is set. The flag is then cleared, so each request runs once.
 */
using UnityEngine;

public class PlayParticleFromScript : MonoBehaviour {

	public bool PlayFromScriptNextUpdate = false;
	void resetParticles(){

		PlayFromScriptNextUpdate = false;

		UnityEngine.ParticleSystem[] pSystems = GetComponentsInChildren<UnityEngine.ParticleSystem>();
		for(int j=0; j<pSystems.Length; j++)
		{
			pSystems[j].Clear();
			pSystems[j].Play();
		}
	}
	
	public void Update() {

		if(PlayFromScriptNextUpdate)
		{
			PlayFromScriptNextUpdate = false;
			resetParticles();

		}
	}


}
