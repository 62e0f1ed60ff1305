// The scenes, in their plainest working form: the preload scene the program starts in, and the scenes the game loads
// by name ("Game", "MapRegions_3D", the level backgrounds). Only the objects, components and fields the code looks up.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static partial class Scenes
{
	/// <summary>The level backgrounds the levels in assets/ name (GameSceneBackground), the first being SceneLoader.defaultScene.</summary>
	static readonly string[] Backgrounds = { "MBL_Scene_0" };

	public static void Register()
	{
		SceneManager.RegisterScene("Game", BuildGame);
		SceneManager.RegisterScene("MapRegions_3D", BuildMap);
		foreach (var name in Backgrounds)
			SceneManager.RegisterScene(name, () => BuildBackground(name));
		// The scenes of each area (Scenes.<Area>.cs).
		MapScenes();
		EventsScenes();
	}

	static partial void MapScenes();
	static partial void EventsScenes();
	static partial void SocialMap(Transform map, MainRegionsAssistant regions);

	/// <summary>The first scene: the splash, the loading panel with its bar, and GamePreloadScene under a root it destroys when done.</summary>
	public static void BuildPreload()
	{
		var root = Make.Root("Preload");
		var preload = Make.Add<GamePreloadScene>(Make.Obj("GamePreloadScene", root.transform));
		preload.Splash = Make.Obj("Splash", root.transform);
		Make.Text("Text", preload.Splash.transform, "Splash");
		var loading = Make.Obj("LoadingPanel", root.transform);
		loading.SetActive(false);
		Make.Set(preload, "LoadingPanel", loading);
		Make.Set(preload, "progressBar", Make.Add<Image>(Make.Obj("ProgressBar", loading.transform)));
		Make.Wake(root);
	}

	/// <summary>"Game": Game with the core prefab of services, and the UI (pages, cameras, darkener).</summary>
	static void BuildGame()
	{
		var root = Make.Root("Game");
		var game = Make.Add<Game>(root);
		game.corePrefab = Prefabs.Core();
		game.emphaticContainer = Make.Obj("EmphaticContainer", root.transform);
		game.emphaticContainer.SetActive(false);
		Make.Wake(root);
		Make.Wake(Pages.Build());
	}

	/// <summary>"MapRegions_3D": one region with the level buttons of the levels in assets/ and the avatar's path through them,
	/// the avatar, the map camera and timings. The map lies on the z = 0 plane; the camera looks at it from z &lt; 0, tilted down.</summary>
	static void BuildMap()
	{
		var root = Make.Root("Map");
		// The time to walk the whole path: here one step, at the pace the default 20 s gives a region of 20 levels.
		Make.Add<MapTiming>(root).WalkAnimationDuration = 1;

		var regions = Make.Add<MainRegionsAssistant>(Make.Obj("Regions", root.transform));
		var region = Make.Add<Region>(Make.Obj("Region_1", regions.transform));
		region.Markers = Make.Add<RegionMarkerList>(Make.Obj("Markers", region.transform));
		region.Markers.OrderedLevelMarkers = new Transform[Levels];
		// The avatar's path: a Bezier curve from marker to marker, its anchors on every third point.
		var path = new Vector3[(Levels - 1) * 3 + 1];
		for (int i = 0; i < Levels; i++)
		{
			var marker = Make.Obj("Marker_" + (i + 1), region.Markers.transform).transform;
			marker.localPosition = new Vector3(4 * i - 2, 0, 0);
			region.Markers.OrderedLevelMarkers[i] = marker;
			// Tagged and with a collider, so the map camera's ray cast finds it under a tap.
			var button = Make.Obj("LevelButton", marker, typeof(LevelButton), typeof(BoxCollider));
			button.tag = "LevelButton";
			for (int k = 0; k < 3 && i * 3 + k < path.Length; k++)
				path[i * 3 + k] = marker.localPosition + new Vector3(4f * k / 3, 0, 0);
		}
		Make.Set(Make.Obj("AvatarSpline", region.transform, typeof(BezierSpline)).GetComponent<BezierSpline>(), "points", path);
		regions.Regions = new[] { region };

		var avatars = Make.Add<MapAvatarsAssistant>(Make.Obj("Avatars", root.transform));
		Make.Set(avatars, "_playarAvatar", Make.Obj("PlayerAvatar", avatars.transform, typeof(PlayerAvatar), typeof(AvatarSplineWalker)).GetComponent<PlayerAvatar>());
		// What follows the avatar's walk: a character's intro at the levels it appears on (none of the shipped levels).
		Make.Obj("CharacterUnlock", root.transform, typeof(CharacterUnlock));

		var camera = Make.Add<MapCamera>(Make.Obj("MapCamera", root.transform));
		// Its collider lies just before the map, over all of it, so that a finger on the map reaches the camera's handlers first.
		var catcher = camera.GetComponent<BoxCollider>();
		catcher.center = new Vector3(0, 0, -1);
		catcher.size = new Vector3(1000, 1000, 0.1f);
		var mainCamera = Make.Obj("MapMainCamera", camera.transform, typeof(Camera), typeof(TouchCamera));
		mainCamera.transform.localRotation = Quaternion.Euler(30, 0, 0);
		camera.MainCamera = mainCamera.GetComponent<Camera>();
		Make.Set(camera, "_touchCam", mainCamera.GetComponent<TouchCamera>());
		camera.TransitionEffectsRight = Make.Obj("TransitionEffectsRight", camera.transform);
		camera.TransitionEffectsLeft = Make.Obj("TransitionEffectsLeft", camera.transform);
		// Per region, its zoom levels (world, region): the camera's place, and the corners of its drag bounds around it in
		// the order MapCamera.GetBounds reads them (br, bl give x; tl the top y and depth, tr the bottom ones).
		camera.RegionProperties = Make.Obj("RegionProperties", camera.transform).transform;
		var regionProps = Make.Obj("Region_1", camera.RegionProperties).transform;
		ZoomLevel(regionProps, "World", new Vector3(0, 17, -30), 0, 0, 0);
		ZoomLevel(regionProps, "Region", new Vector3(0, 9, -16), 6, 3, 1);
		SocialMap(root.transform, regions);
		Make.Wake(root);
		// MapAssistant wakes last: its Awake sets up the regions, the avatar and the camera.
		Make.Wake(Make.Obj("MapAssistant", null, typeof(MapAssistant)));
	}

	static void ZoomLevel(Transform region, string name, Vector3 position, float x, float y, float depth)
	{
		var level = Make.Obj(name, region).transform;
		level.localPosition = position;
		Make.Obj("BottomRight", level).transform.localPosition = new Vector3(x, 0, 0);
		Make.Obj("BottomLeft", level).transform.localPosition = new Vector3(-x, 0, 0);
		Make.Obj("TopLeft", level).transform.localPosition = new Vector3(0, y, depth);
		Make.Obj("TopRight", level).transform.localPosition = new Vector3(0, -y, -depth);
	}

	/// <summary>The level buttons on the map: one per level shipped in assets/StreamingAssets/levels.</summary>
	const int Levels = 2;

	/// <summary>A level's background: the LevelView that places the board.</summary>
	static void BuildBackground(string name)
	{
		var root = Make.Root(name);
		var view = Make.Add<LevelView>(root);
		view.BoardPosition = Make.Obj("BoardPosition", root.transform).transform;
		Make.Wake(root);
	}
}
