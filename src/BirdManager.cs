/*
 * Plays one randomly chosen bird emitter at random intervals between minInterval and maxInterval
 * seconds. It pauses while an outside delay counts down or while the current region differs from
 * regionSpecific. The static m holds the last instance woken, so other code can reach it to push
 * spawns back.
 */
using UnityEngine;

public class BirdManager : MonoBehaviour
{
	public float minInterval = 10;
	public float maxInterval = 40;
	
	public GameObject[] birdEmitters;
	
	float timer;
	
	float delaySpawn;
	
	public int regionSpecific = -1;

	public static BirdManager m;
	
	
	public float playbackSpeed = 1;
	
	void Awake()
	{
		m = this;
	}
	
	void Start()
	{
		// The first wait is drawn before the clamp below, so it uses the inspector values as they
		// stand.
		timer = getBirdWait();
		
		minInterval = Mathf.Max(minInterval, 5);
		maxInterval = Mathf.Min(maxInterval, 200);
		
		for(int i=0; i<birdEmitters.Length; i++)
		{
			UpdateEmitter( birdEmitters[i], false);
		}
	}
	
	float getBirdWait()
	{
		return UnityEngine.Random.Range(minInterval, maxInterval);
	}
	
	/// <summary>
	/// Only lengthens the pending delay; a shorter request while a longer one runs is ignored.
	/// </summary>
	public void SetSpawnBirdDelay(float wait)
	{
		if(wait>delaySpawn)
		delaySpawn = wait;
	}
	
	void Update()
	{
		// A negative regionSpecific turns the region check off, and the check is also skipped when
		// no RegionProgress exists.
		if( regionSpecific >= 0 )
		{
			if( RegionProgress.m != null && RegionProgress.m.currentRegion != regionSpecific )
				return;
		}
		
		if( delaySpawn > 0 )
		{
			delaySpawn -= Time.deltaTime;
			return;
		}
		
		if( birdEmitters.Length>0 )
		{
			timer -= Time.deltaTime;
			
			if( timer <= 0 )
			{
				int birdID = UnityEngine.Random.Range(0,birdEmitters.Length);
				
				GameObject birds = birdEmitters[birdID];
				
				UpdateEmitter( birds, true );
			
				
				timer = getBirdWait();
			}
		}
	}
	
	/// <summary>
	/// Stops each particle system under the emitter and sets it to one-shot with no start delay and
	/// the shared playback speed. It restarts the systems only when play is true; Start calls this
	/// with false so that every emitter begins stopped.
	/// </summary>
	void UpdateEmitter( GameObject birds, bool play )
	{
		UnityEngine.ParticleSystem[] pSystems = birds.GetComponentsInChildren<UnityEngine.ParticleSystem>();
		
		for(int j=0; j<pSystems.Length; j++)
		{
			pSystems[j].Stop();
			pSystems[j].startDelay = 0;
			pSystems[j].loop = false;
			pSystems[j].playbackSpeed = playbackSpeed;
			
			if(play)
				pSystems[j].Play();
		}
		
	}
}
