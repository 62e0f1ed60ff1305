// The scenes, in their plainest working form: the preload scene the program starts in, and the scenes the game loads
// by name ("Game", "MapRegions_3D", the level backgrounds). Only the objects, components and fields the code looks up.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Scenes
{
	/// <summary>The level backgrounds the levels in assets/ name (GameSceneBackground), the first being SceneLoader.defaultScene.</summary>
	static readonly string[] Backgrounds = { "MBL_Scene_0" };

	public static void Register()
	{
		SceneManager.RegisterScene("Game", BuildGame);
		SceneManager.RegisterScene("MapRegions_3D", BuildMap);
		foreach (var name in Backgrounds)
			SceneManager.RegisterScene(name, () => BuildBackground(name));
	}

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

	/// <summary>"MapRegions_3D": one region with the level buttons of the levels in assets/, the avatar, the map camera and timings.</summary>
	static void BuildMap()
	{
		var root = Make.Root("Map");
		Make.Add<MapTiming>(root);

		var regions = Make.Add<RegionsAssistant>(Make.Obj("Regions", root.transform));
		var region = Make.Add<Region>(Make.Obj("Region_1", regions.transform));
		region.Markers = Make.Add<RegionMarkerList>(Make.Obj("Markers", region.transform));
		region.Markers.OrderedLevelMarkers = new Transform[Levels];
		for (int i = 0; i < Levels; i++)
		{
			region.Markers.OrderedLevelMarkers[i] = Make.Obj("Marker_" + (i + 1), region.Markers.transform).transform;
			Make.Obj("LevelButton", region.Markers.OrderedLevelMarkers[i], typeof(LevelButton));
		}
		regions.Regions = new[] { region };

		var avatars = Make.Add<MapAvatarsAssistant>(Make.Obj("Avatars", root.transform));
		Make.Set(avatars, "_playarAvatar", Make.Obj("PlayerAvatar", avatars.transform, typeof(PlayerAvatar)).GetComponent<PlayerAvatar>());

		var camera = Make.Add<MapCamera>(Make.Obj("MapCamera", root.transform));
		camera.MainCamera = Make.Obj("MapMainCamera", camera.transform, typeof(Camera), typeof(TouchCamera)).GetComponent<Camera>();
		camera.TransitionEffectsRight = Make.Obj("TransitionEffectsRight", camera.transform);
		camera.TransitionEffectsLeft = Make.Obj("TransitionEffectsLeft", camera.transform);
		// Per region, its zoom levels (world, region, level), each with the corners of its drag bounds.
		camera.RegionProperties = Make.Obj("RegionProperties", camera.transform).transform;
		var regionProps = Make.Obj("Region_1", camera.RegionProperties).transform;
		foreach (var zoom in new[] { "World", "Region", "Level" })
		{
			var level = Make.Obj(zoom, regionProps).transform;
			Make.Obj("Min", level).transform.localPosition = new Vector3(-5, 0, -5);
			Make.Obj("Max", level).transform.localPosition = new Vector3(5, 0, 5);
		}
		Make.Wake(root);
		// MapAssistant wakes last: its Awake sets up the regions, the avatar and the camera.
		Make.Wake(Make.Obj("MapAssistant", null, typeof(MapAssistant)));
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
