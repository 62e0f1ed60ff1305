/*
 * Two scene components: one limits logging to errors as soon as it loads, and the other replaces
 * the scene's three ambient colors with its own while enabled, then puts back whatever colors were
 * active before.
 */
using UnityEngine;

public class LogChattiness: MonoBehaviour {
	private void Awake() {
		// This sets the filter on the shared default logger, so it affects all Debug logging, not
		// just this object.
		Debug.logger.filterLogType = LogType.Error;
	}
}

public class AlterAmbientLighting : MonoBehaviour {

	public Color SceneAmbientSky = Color.gray;
	public Color SceneAmbientHorizon = Color.gray;
	public Color SceneAmbientFloor = Color.gray;

	private Color SavedSceneAmbientSky = Color.gray;
	private Color SavedSceneAmbientHorizon = Color.gray;
	private Color SavedSceneAmbientFloor = Color.gray;
	    
	/// <summary>
	/// The current colors are saved before they are overwritten; reversing the order would make
	/// OnDisable restore this component's own colors.
	/// </summary>
	private void OnEnable() {
		SavedSceneAmbientSky = RenderSettings.ambientSkyColor;
		SavedSceneAmbientHorizon = RenderSettings.ambientEquatorColor;
		SavedSceneAmbientFloor = RenderSettings.ambientGroundColor;
		RenderSettings.ambientSkyColor = SceneAmbientSky;
		RenderSettings.ambientEquatorColor = SceneAmbientHorizon;
		RenderSettings.ambientGroundColor = SceneAmbientFloor;
	}

	private void OnDisable() {
		RenderSettings.ambientSkyColor = SavedSceneAmbientSky;
		RenderSettings.ambientEquatorColor = SavedSceneAmbientHorizon;
		RenderSettings.ambientGroundColor = SavedSceneAmbientFloor;	
	}

	void Start() {
	}

}
