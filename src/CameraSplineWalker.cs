/*
 * Moves this object's local position along a Bezier spline between map levels, one level per third
 * control point. Walk and SetToLevel take the spline passed in, or the region's avatar spline from
 * FindRegionSpline, then convert global level numbers into region-local ones. SetToLevel places
 * the object at once, while Walk runs DoWalk, which advances each frame and calls onSuccess on
 * arrival.
 */
using UnityEngine;

public class CameraSplineWalker : MonoBehaviour {
	
	public BezierSpline Spline;
	
	/// <summary>
	/// Only SplineWalkerMode.Once snaps to the exact end point when the walk overshoots; other
	/// modes stop at the last frame's position.
	/// </summary>
	public SplineWalkerMode mode;

	private int ClampSplinePoint (int level) {
		return Mathf.Clamp(level, 0, Spline.ControlPointCount - 1);
	}

	/// <summary>
	/// Level 1 maps to control point 0, level 2 to 3, level 3 to 6.
	/// </summary>
	private int IndexToSplinePoint(int i) {
		return (i - 1) * 3;
	}

	/// <summary>
	/// With 7 control points, index 3 gives progress 0.5.
	/// </summary>
	private float IndexSplineToProgress (int splineIndex) {
		return splineIndex / (float)(Spline.ControlPointCount - 1);
	}

	public void Walk(int levelFrom, int levelTo, int regionId, float tduration, System.Action onSuccess = null, System.Action onFail = null, BezierSpline spline = null) {
		if(spline == null)
		{
			FindRegionSpline(levelFrom,regionId);
		}
		else
		{
			Spline = spline;
		}
		
		if (Spline == null || Spline.ControlPointCount== 0)
		{
			Debug.LogError("Spline == " + Spline +" "+ ((Spline != null) ? Spline.ControlPointCount : -1));
			if (onFail != null) onFail();
			return;
		}
		// Subtracting regionId*LevelsPerRegion makes levels region-local and 1-based: if
		// LevelsPerRegion were 20, global level 22 in region 1 becomes level 2.
		int levelOffset = regionId * Region.LevelsPerRegion + 1;
		levelFrom  = levelFrom - levelOffset + 1;
		levelTo = levelTo - levelOffset + 1;

		// Coroutines cannot start on an inactive object, so the walk fails through onFail instead.
		if(transform.gameObject.activeInHierarchy)
		{
			StartCoroutine(DoWalk(levelFrom, levelTo, tduration, onSuccess, onFail));
		}
		else
		{
			Debug.LogError("Camera walk was called on inactive object");
			if(onFail != null) onFail();
		}
	}

	public void SetToLevel (int level, int regionId, BezierSpline spline = null)
	{
		if (spline == null)
			FindRegionSpline (level, regionId);
		else
			Spline = spline;


		int levelOffset = regionId * Region.LevelsPerRegion + 1;
		level = level - levelOffset + 1;

		int levelIndex = IndexToSplinePoint (level);
		float levelProgress = IndexSplineToProgress (levelIndex);
		Vector3 position = Spline.GetPoint (levelProgress);

		transform.localPosition = position;


	}
	public void FindRegionSpline(int level , int regionId)
	{
		if(RegionsAssistant.Instance.Regions.Length > regionId)
		{
			Region region = RegionsAssistant.Instance.Regions[regionId];
			Spline = region.AvatarSpline;
		}
	}

	System.Collections.IEnumerator DoWalk(int levelFrom, int levelTo, float duration, System.Action callback = null, System.Action onFail = null)
	{
		int indexFrom = IndexToSplinePoint (levelFrom);
		int indexTo = IndexToSplinePoint (levelTo);

		if(indexFrom < 0 || indexFrom >= Spline.ControlPointCount)
		{
			Debug.LogWarning("[AvatarSplineWalker] Index indexFrom out of bounds! " + indexFrom);
			indexFrom = ClampSplinePoint(indexFrom);
		}

		if(indexTo < 0 || indexTo >= Spline.ControlPointCount)
		{
			Debug.LogWarning("[AvatarSplineWalker] Index indexTo out of bounds! " + indexTo);
			indexTo = ClampSplinePoint(indexTo);
		}

		Vector3 positionFrom = Spline.GetControlPoint (indexFrom);
		Vector3 positionCurrent = positionFrom;

		float progressStart = IndexSplineToProgress (indexFrom);
		float progressCurrent = progressStart;
		float progressEnd =  IndexSplineToProgress (indexTo);

		transform.localPosition = Spline.GetPoint (progressStart);
		
		float velocityMultiplier = 1;
		float distance = progressEnd - progressStart;
		
		if (distance == 0f)
		{
			if(callback!= null) callback();
			
			Debug.LogWarning("Distance to travel equal 0");
			yield break;
		}
		
		// When levelTo lies before levelFrom, the first step already passes progressEnd, so the
		// loop ends after one pass.
		do {

			float progress = (progressCurrent - progressStart) / distance;
			velocityMultiplier = MapTiming.Instance.TutorialCameraMovingVelocity.Evaluate(progress);
		
			
			// Equals progressCurrent + 0.5*dt*(1+v)/duration. With v = 1 the step is dt/duration,
			// so duration is the time for the whole spline, and a walk spanning progress 0.25
			// takes 0.25*duration seconds.
			progressCurrent = Mathf.Lerp(progressCurrent, progressCurrent + (Time.deltaTime  + Time.deltaTime * velocityMultiplier)/ duration, 0.5f);
			
			if (progressCurrent > progressEnd)
			{
				//stopping by itself
				if(mode == SplineWalkerMode.Once)
				{
					progressCurrent = progressEnd;
					
					positionCurrent = Spline.GetPoint(progressCurrent);
					transform.localPosition = positionCurrent;
				}
				break;
			}
			positionCurrent = Spline.GetPoint(progressCurrent);
			transform.localPosition = positionCurrent;
			
			yield return null;
		} while  (progressCurrent < progressEnd);
		
		if(callback != null) callback();

		yield return null;
	}
}
