using SharedCore;
using UnityEngine;

/// <summary>
/// Base of the game's services: one live instance of T, registered in the ServiceLocator when it
/// wakes. A subclass registers under T, so MonoService&lt;SessionAssistant&gt;.Instance is the
/// TBSessionAssistant. Services outlive scene loads; a second instance that wakes while one is
/// alive (e.g. a scene's copy) destroys itself.
/// </summary>
public class MonoService<T> : MonoBehaviour where T : MonoService<T>
{
	/// <summary>
	/// Null while no instance is alive; nothing is created on demand (use ForceInitialize).
	/// </summary>
	public static T Instance
	{
		get { return HasInstance() ? ServiceLocator.Get<T>() : null; }
	}

	public static bool HasInstance()
	{
		// A destroyed service stays in the locator but compares equal to null.
		return ServiceLocator.Has<T>() && ServiceLocator.Get<T>() != null;
	}

	/// <summary>
	/// Creates the service on a new object named after T.
	/// </summary>
	public static void ForceInitialize()
	{
		new GameObject(typeof(T).Name).AddComponent<T>();
	}

	/// <summary>
	/// Creates the service from the prefab at a Resources path, e.g. "Scripts/ScoreAssistant".
	/// </summary>
	public static void ForceInitialize(string path)
	{
		Instantiate(Resources.Load<GameObject>(path));
	}

	protected virtual void Awake()
	{
		if (HasInstance() && Instance != this)
		{
			Destroy(this);
			return;
		}
		ServiceLocator.Add((T)this);
		DontDestroyOnLoad(gameObject);
	}
}
