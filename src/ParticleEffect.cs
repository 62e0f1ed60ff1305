/*
 * Sets the particle renderer's sorting layer and order, and parents a root-level effect under the
 * active board. When killAfterLifetime is set, it destroys the object once the particles have
 * played out.
 */
using System.Collections;
using UnityEngine;

public class ParticleEffect : MonoBehaviour
{
	ParticleSystem ps;
	public string sortingLayer;
	public int sortingOrder;
	
	public bool killAfterLifetime = true;

	void Start()
	{
		// Only spawn effects when there's a session
		if (MonoService<SessionAssistant>.Instance.CurrentSession.Board == null)
			return;

		// Nothing below runs when there is no session board, including the timed destroy.
		ps = GetComponent<ParticleSystem>();
		
		
		ps.GetComponent<Renderer>().sortingLayerName = sortingLayer;
		ps.GetComponent<Renderer>().sortingOrder = sortingOrder;
		if(killAfterLifetime)
			StartCoroutine("Kill");
		
		if(transform.parent == null)
			transform.parent = Board.Active.transform;
	}

	IEnumerator Kill()
	{
		// The wait is the system's duration plus the particles' start lifetime, so the last
		// particles finish before the destroy.
		yield return new WaitForSeconds(ps.duration + ps.startLifetime);
		Destroy(gameObject);
	}
}
