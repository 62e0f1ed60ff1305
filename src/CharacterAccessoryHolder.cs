/*
 * Scene-wide singleton holding the tuning for chip flights: scale and acceleration curves and the
 * fly-down speed.
 */
using UnityEngine;

public class CharacterAccessoryHolder : MonoBehaviour
{
	private static CharacterAccessoryHolder _instance;
	public static CharacterAccessoryHolder Instance
	{
		get
		{
			// Falls back to a scene search when Awake hasn't run yet.
			if (_instance == null)
			{
				_instance = FindObjectOfType<CharacterAccessoryHolder>();
			}
			return _instance;
		}
	}

	// Chip collections
	[Header("Chip collections")]
	public AnimationCurve FoodFlightScale = new AnimationCurve();
	public AnimationCurve FoodAccelerationScale = new AnimationCurve();
	public float FoodFlyDownSpeed = 10f;


	public void Awake()
	{
		_instance = this;
	}
}
