using System.Collections;
using SharedCore;
using UnityEngine;

/// <summary>
/// The region progress view's star attack: a star flies from here to a factory on the map, then
/// RegionProgressView.FactoryDestroyEvent is sent for that factory.
/// </summary>
public class StarFactoryAttackAnimation : MonoBehaviour
{
	/// <summary>The flying star; without one the hit comes at once.</summary>
	public GameObject starPrefab;
	public float flyTime = 1f;

	public bool IsShooting { get; private set; }

	public IEnumerator ShootFactory(Transform factory)
	{
		IsShooting = true;
		if (starPrefab)
		{
			// The view is screen space, the factory is in the world.
			var camera = Camera.main;
			var target = camera ? camera.WorldToScreenPoint(factory.position) : factory.position;
			var star = (GameObject)Instantiate(starPrefab, transform.position, Quaternion.identity, transform);
			yield return StartCoroutine(star.FlyToAndDestroyInTime(target, flyTime));
		}
		IsShooting = false;
		Messenger.Broadcast(RegionProgressView.FactoryDestroyEvent, factory.GetComponent<HappyMonsterFactory>());
	}
}
