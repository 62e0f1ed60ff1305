// The timed events' scenes, in their plainest working form: the event maps the game goes to from an announcement's
// Let's go ("EventRegion_Default" for the limited time event, "EventRegion_FactoryChallenge" for the factory challenge),
// built as the main map is (Scenes.Map.cs BuildMap), and the backgrounds of their levels.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

static partial class Scenes
{
	static partial void EventsScenes()
	{
		SceneManager.RegisterScene("EventRegion_Default", () => BuildEventMap("EventRegion_Default", false));
		SceneManager.RegisterScene("EventRegion_FactoryChallenge", () => BuildEventMap("EventRegion_FactoryChallenge", true));
		foreach (var name in new[] { "MBL_Scene_SE_TreasureIsle", "MBL_Scene_FactoryChallenge" })
			SceneManager.RegisterScene(name, () => BuildBackground(name));
	}

	/// <summary>
	/// An event map: one region whose path runs through the event's levels to its chests (the limited time event's regular
	/// chest, then its perfect one; the factory challenge's one chest, under its lid), the avatar, the map camera, timings;
	/// the map's pages show its buttons (LTEMapButtons), the way back to the main map.
	/// </summary>
	static void BuildEventMap(string name, bool challenge)
	{
		var root = Make.Root(name);
		Pages.EventMapButtons();
		// A level node for each of the event's levels.
		int eventLevels = MonoService<LimitedTimeEventAssistant>.Instance.LevelsInActiveEvent(
			challenge ? LimitedTimeEventAssistant.EventType.FactoryChallenge : LimitedTimeEventAssistant.EventType.LTLE);
		Make.Add<MapTiming>(root).WalkAnimationDuration = 1;
		var regions = (RegionsAssistant)Make.Obj("Regions", root.transform, challenge ? typeof(ChallengeRegionsAssistant) : typeof(EventRegionsAssistant)).GetComponent<RegionsAssistant>();
		var region = Make.Add<Region>(Make.Obj("Region_1", regions.transform));
		regions.Regions = new[] { region };
		region.Markers = Make.Add<RegionMarkerList>(Make.Obj("Markers", region.transform));
		// The path's nodes: the event's levels, then its chests.
		var chestNodes = challenge ? new Func<Transform, EventChestNode>[] { Chest<ChallengeEventChest> }
			: new Func<Transform, EventChestNode>[] { Chest<LTLERegularChestNode>, Chest<LTLEPerfectChestNode> };
		int count = eventLevels + chestNodes.Length;
		region.Markers.OrderedLevelMarkers = new Transform[count];
		var path = new Vector3[(count - 1) * 3 + 1];
		var chests = new List<EventChestNode>();
		for (int i = 0; i < count; i++)
		{
			var marker = Make.Obj("Marker_" + (i + 1), region.Markers.transform).transform;
			// Two apart, on odd x: none at the origin, where the UI camera stands.
			marker.localPosition = new Vector3(2 * i + 1 - count / 2 * 2, 0, 0);
			region.Markers.OrderedLevelMarkers[i] = marker;
			for (int k = 0; k < 3 && i * 3 + k < path.Length; k++)
				path[i * 3 + k] = marker.localPosition + new Vector3(2f * k / 3, 0, 0);
			if (i < eventLevels)
			{
				LevelButton<LevelButton>(Make.Obj("LevelButton", marker));
				continue;
			}
			// A chest's reward is the event's pack of its id; passed, it counts as ChestOffset nodes of the path.
			var chest = chestNodes[chests.Count](marker);
			chest.ChestId = chests.Count.ToString();
			chest.ChestOffset = chests.Count + 1;
			chest.IsFinalPerfectChest = chests.Count == 1;
			chest.EventType = challenge ? LimitedTimeEventAssistant.EventType.FactoryChallenge : LimitedTimeEventAssistant.EventType.LTLE;
			chests.Add(chest);
		}
		Make.Set(Make.Obj("AvatarSpline", region.transform, typeof(BezierSpline)).GetComponent<BezierSpline>(), "points", path);
		var eventRegions = regions as EventRegionsAssistant;
		if (eventRegions)
			eventRegions.Chests = chests.ToArray();
		else
		{
			// The factory's lid stands over the chest until the challenge is done; it goes as the chest opens.
			var challengeRegions = (ChallengeRegionsAssistant)regions;
			challengeRegions.Chests = chests.Cast<ChallengeEventChest>().ToArray();
			challengeRegions.LidGO = Make.Obj("Lid", chests[0].transform);
			var lid = Make.Add<FactoryChallengeLid>(chests[0].gameObject);
			lid.LidGO = challengeRegions.LidGO;
			chests[0].onArriveEvent.AddListener(lid.HideLid);
		}

		var avatars = Make.Add<MapAvatarsAssistant>(Make.Obj("Avatars", root.transform));
		Make.Set(avatars, "_playarAvatar", Make.Obj("PlayerAvatar", avatars.transform, typeof(PlayerAvatar), typeof(AvatarSplineWalker)).GetComponent<PlayerAvatar>());

		var camera = MapCameraRig(root.transform);
		var regionProps = Make.Obj("Region_1", camera.RegionProperties).transform;
		ZoomLevel(regionProps, "World", new Vector3(0, 17, -30), 0, 0, 0);
		ZoomLevel(regionProps, "Region", new Vector3(0, 9, -16), 3, 3, 1);
		Make.Wake(root);
		Make.Wake(Make.Obj("MapAssistant", null, typeof(MapAssistant)));
	}

	/// <summary>A chest: a level button of its own class, with the animator that opens it.</summary>
	static EventChestNode Chest<T>(Transform marker) where T : EventChestNode
	{
		var chest = LevelButton<T>(Make.Obj("Chest", marker, typeof(Animator))).GetComponent<T>();
		chest.Animator = chest.GetComponent<Animator>();
		chest.Animator.runtimeAnimatorController = ChestAnimator;
		return chest;
	}

	/// <summary>
	/// A chest's animator: closed until "IsOpen"; opening ends in OnAnimationChestOpenFinished, which the chest's reward flow
	/// waits for, and it stays open.
	/// </summary>
	static readonly RuntimeAnimatorController ChestAnimator = new RuntimeAnimatorController()
		.AddParameter("IsOpen", AnimatorControllerParameterType.Bool)
		.AddState("Closed", loop: true).AddState("Open", OpenClip()).AddState("Opened", loop: true)
		.AddTransition("Closed", "Open", "IsOpen", 1).AddTransition("Open", "Opened");

	static AnimationClip OpenClip()
	{
		var clip = new AnimationClip("Open");
		clip.AddEvent(new AnimationEvent { time = clip.length, functionName = "OnAnimationChestOpenFinished" });
		return clip;
	}
}
