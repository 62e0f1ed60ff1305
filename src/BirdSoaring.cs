/*
 * Flies a bird forward at a constant speed, switching between gliding and flapping on random
 * timers. It curves back whenever it strays beyond a randomised radius around its start point.
 * Flapping restores the sibling AnimateShader's timeScalar, and gliding sets it to zero, which
 * freezes that shader's clock.
 */
using UnityEngine;

public class BirdSoaring : MonoBehaviour {
	
	public float homeRadius = 5;
	
	public float flySpeed = 3;
	
	public float glideTime = 5;
	
	public float flapTime = 5;
	
	public float turnRate = 1;
	
	float animRate = 1;
	
	Vector3 homePos;
	
	enum birdStateEnum {gliding, flapping}
	birdStateEnum state;
	
	float wingTimer;
	
	float homeRadiusSqr;
	
	// Use this for initialization
	void Start () {
		homePos = transform.position;
		
		if(Random.value<.5f)
		state = birdStateEnum.gliding;
		else
		state = birdStateEnum.flapping;
		
		// Turn rate varies by ±20%, speed by ±10% and radius by ±20%, so birds set up with the
		// same values still differ.
		turnRate = Random.Range(turnRate*.8f, turnRate*1.2f);
		flySpeed = Random.Range(flySpeed*.9f, flySpeed*1.1f);
		homeRadius = Random.Range(homeRadius*.8f, homeRadius*1.2f);
		
		homeRadiusSqr = homeRadius * homeRadius;
		
		animShader = GetComponent<AnimateShader>();
		
		// The original timeScalar is kept so that flapping can restore it after a glide has zeroed
		// it.
		if(animShader!=null)
			animRate = animShader.timeScalar;
	}
	
	AnimateShader animShader;
	
	float turning;

	// Update is called once per frame
	void Update () {
		
		
		Vector3 disp = transform.position - homePos;
		
		float distSqr = disp.sqrMagnitude;
		
		bool returnHome = false;
		
		if(distSqr > homeRadiusSqr)
			returnHome = true;
		
		// wingTimer starts at zero, so the first frame flips the random starting state and draws
		// the first real timer.
		wingTimer -= Time.deltaTime;
		
		if(wingTimer<=0)
		{
			if(state == birdStateEnum.flapping)
			{
				state = birdStateEnum.gliding;
				wingTimer = Random.Range(glideTime*.7f, glideTime*1.3f);
				
				if(animShader!=null)	
					animShader.timeScalar = 0;
			}
			else
			{
				state = birdStateEnum.flapping;
				wingTimer = Random.Range(flapTime*.7f, flapTime*1.3f);
				
				
				if(animShader!=null)	
					animShader.timeScalar = animRate;
			}
		}
		
		
		if(returnHome)
		{
			// The turn direction is picked at random once and kept, since nothing resets turning.
			// Adding the right vector, scaled by turning·dt, to forward bends the heading a little
			// each frame while the bird is outside the radius.
			if(turning==0)
			{
				if(Random.value<.5f)
					turning = turnRate;
				else
					turning = -turnRate;
			}
			

			transform.forward +=  transform.right * turning * Time.deltaTime;
		}
					
		Vector3 localVelocity = transform.forward * flySpeed;
				
		transform.position += (localVelocity) * Time.deltaTime;
		
	}
}
