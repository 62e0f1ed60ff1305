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

	/// <summary>A level's background: the LevelView that places the board.</summary>
	static void BuildBackground(string name)
	{
		var root = Make.Root(name);
		var view = Make.Add<LevelView>(root);
		view.BoardPosition = Make.Obj("BoardPosition", root.transform).transform;
		// The camera ProCamera2D drives and shakes: effects from the HUD start where it shows the HUD on the board's plane.
		Make.Obj("GameCamera", root.transform, typeof(Camera), typeof(Com.LuisPedroFonseca.ProCamera2D.ProCamera2D), typeof(Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake));
		Make.Wake(root);
	}
}
