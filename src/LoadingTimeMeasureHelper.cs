/*
 * Measures load time as the seconds from the first Awake to GameLoaded, minus time spent paused.
 * The static fields keep the startup time and the suspend total across instances, and -1 marks
 * unset values. GetLoadTime computes the result on first request if GameLoaded was never called.
 */
using UnityEngine;

public class LoadingTimeMeasureHelper : MonoService<LoadingTimeMeasureHelper>
{
	private static float _applicationPauseStart = -1;
	private static float _applicationPauseEnd;
	private static float _suspendTime;

	private static float _startupTime = -1;
	private float _loadTime = -1;

	protected override void Awake()
	{
		base.Awake();
		if (_startupTime == -1)
		{
			_startupTime = Time.realtimeSinceStartup;
		}
	}

	private void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			_applicationPauseStart = Time.realtimeSinceStartup;
			return;
		}
		if (_applicationPauseStart == -1)
		{
			return;
		}
		_applicationPauseEnd = Time.realtimeSinceStartup;

		_suspendTime += _applicationPauseEnd - _applicationPauseStart;
		_applicationPauseStart = -1;
	}

	public void GameLoaded()
	{
		_loadTime = Time.realtimeSinceStartup - _startupTime - _suspendTime;
	}
	
	public float GetLoadTime()
	{
		if (_loadTime == -1)
		{
			GameLoaded();
		}
		return _loadTime;
	}
}
