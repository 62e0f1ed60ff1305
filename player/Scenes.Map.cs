// The world map scene "MapRegions_3D", in its plainest working form: a region per region of the shipped level list
// (assets/StreamingAssets/levels/launch/config.json) with a level button per level, the avatar's path through them, its
// Happy Monster factory and (the first region) its challenge path; the avatar, the map camera with each region's zoom
// levels, the challenge path assistant and timings. The map lies on the z = 0 plane; the camera looks at it from z < 0,
// tilted down. Regions sit side by side, each going on from the last one's last level.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

static partial class Scenes
{
	/// <summary>
	/// The levels of each part of the shipped level list, in order: "region_N" holds the levels of region N, and
	/// "challenge_region_N" those of its challenge path.
	/// </summary>
	public static Dictionary<string, List<int>> LevelList()
	{
		var config = JObject.Parse(File.ReadAllText(Path.Combine(Engine.AssetsPath, "StreamingAssets/levels/launch/config.json")));
		return ((JObject)config["map"]["regions"]).Properties().ToDictionary(region => region.Name, region => ((JObject)region.Value["levels"])
			.Properties().Select(level => int.Parse(level.Name.Replace("level_", ""))).ToList());
	}

	static partial void MapScenes()
	{
		SceneManager.RegisterScene("MapRegions_3D", BuildMap);
	}

	/// <summary>"MapRegions_3D": the regions, the avatar, the camera; MapAssistant wakes last and sets them up.</summary>
	static void BuildMap()
	{
		var root = Make.Root("Map");
		// The time to walk the whole path: here one step, at the pace the default 20 s gives a region of 20 levels.
		Make.Add<MapTiming>(root).WalkAnimationDuration = 1;
		Make.Obj("ChallengePathAssistant", root.transform, typeof(ChallengePathAssistant));

		var regions = Make.Add<MainRegionsAssistant>(Make.Obj("Regions", root.transform));
		var camera = MapCameraRig(root.transform);
		var levels = LevelList();
		regions.Regions = new Region[levels.Keys.Count(name => name.StartsWith("region_"))];
		for (int r = 0; r < regions.Regions.Length; r++)
		{
			// The avatar's path goes on from region to region: a region's first level (at (-3, -5) in it) lies a step (2
			// along x) right of the last level of the region before.
			var offset = r == 0 ? Vector3.zero : regions.Regions[r - 1].Markers.OrderedLevelMarkers.Last().position + new Vector3(5, 5, 0);
			regions.Regions[r] = BuildRegion(r, levels["region_" + (r + 1)].Count, regions.transform, offset);
			// The region's zoom levels (world, region): the camera's place, and the corners of its drag bounds around it
			// in the order MapCamera.GetBounds reads them (br, bl give x; tl the top y and depth, tr the bottom ones).
			var regionProps = Make.Obj("Region_" + (r + 1), camera.RegionProperties).transform;
			regionProps.localPosition = offset;
			ZoomLevel(regionProps, "World", new Vector3(0, 17, -30), 0, 0, 0);
			ZoomLevel(regionProps, "Region", new Vector3(0, 9, -16), 6, 3, 1);
			List<int> challengeLevels;
			if (levels.TryGetValue("challenge_region_" + (r + 1), out challengeLevels))
				ChallengePath(regions.Regions[r], challengeLevels);
		}
		SocialMap(root.transform, regions);

		var avatars = Make.Add<MapAvatarsAssistant>(Make.Obj("Avatars", root.transform));
		Make.Set(avatars, "_playarAvatar", Make.Obj("PlayerAvatar", avatars.transform, typeof(PlayerAvatar), typeof(AvatarSplineWalker)).GetComponent<PlayerAvatar>());
		Make.Wake(root);
		// MapAssistant wakes last: its Awake sets up the regions, the avatar and the camera.
		Make.Wake(Make.Obj("MapAssistant", null, typeof(MapAssistant)));
	}

	/// <summary>
	/// A map's camera: its collider just before the map and over all of it, so that a finger on the map reaches the
	/// camera's handlers first; the camera itself, tilted down; its transition effects; the holder of the regions' zoom levels.
	/// </summary>
	static MapCamera MapCameraRig(Transform root)
	{
		var camera = Make.Add<MapCamera>(Make.Obj("MapCamera", root));
		var catcher = camera.GetComponent<BoxCollider>();
		catcher.center = new Vector3(0, 0, -1);
		catcher.size = new Vector3(1000, 1000, 0.1f);
		var mainCamera = Make.Obj("MapMainCamera", camera.transform, typeof(Camera), typeof(TouchCamera));
		mainCamera.transform.localRotation = Quaternion.Euler(30, 0, 0);
		camera.MainCamera = mainCamera.GetComponent<Camera>();
		Make.Set(camera, "_touchCam", mainCamera.GetComponent<TouchCamera>());
		camera.TransitionEffectsRight = Make.Obj("TransitionEffectsRight", camera.transform);
		camera.TransitionEffectsLeft = Make.Obj("TransitionEffectsLeft", camera.transform);
		camera.RegionProperties = Make.Obj("RegionProperties", camera.transform).transform;
		return camera;
	}

	/// <summary>A region's challenge path: a node for each of its levels below the region's levels, rewarded with gold.</summary>
	static void ChallengePath(Region region, List<int> levels)
	{
		var challenge = Make.Add<ChallengePaths>(region.gameObject);
		challenge.ChallengeRegion = region;
		challenge.Rewards = new[] { new Reward { RewardType = RewardType.HardCurrency, amount = 5 } };
		challenge.ChallengeLevels = levels.Select((id, i) =>
		{
			var node = Make.Obj("Challenge_" + (i + 1), region.transform).transform;
			node.localPosition = new Vector3(2 * i - 2, -7.5f, 0);
			return new ChallengeLevel { levelNode = node, levelId = id };
		}).ToArray();
	}

	/// <summary>
	/// A region: its level buttons on markers in rows of four, going back and forth up the map, the avatar's path (a
	/// Bezier curve from marker to marker, its anchors on every third point), and its factory.
	/// </summary>
	static Region BuildRegion(int index, int count, Transform parent, Vector3 offset)
	{
		var region = Make.Add<Region>(Make.Obj("Region_" + (index + 1), parent));
		region.transform.localPosition = offset;
		region.regionId = index;
		region.Markers = Make.Add<RegionMarkerList>(Make.Obj("Markers", region.transform));
		region.Markers.OrderedLevelMarkers = new Transform[count];
		var path = new Vector3[(count - 1) * 3 + 1];
		for (int i = 0; i < count; i++)
		{
			var marker = Make.Obj("Marker_" + (i + 1), region.Markers.transform).transform;
			int row = i / 4, column = row % 2 == 0 ? i % 4 : 3 - i % 4;
			marker.localPosition = new Vector3(2 * column - 3, 2.5f * row - 5, 0);
			region.Markers.OrderedLevelMarkers[i] = marker;
			LevelButton<LevelButton>(Make.Obj("LevelButton", marker));
			path[i * 3] = marker.localPosition;
			if (i > 0)
			{
				var from = path[i * 3 - 3];
				path[i * 3 - 2] = Vector3.Lerp(from, marker.localPosition, 1f / 3);
				path[i * 3 - 1] = Vector3.Lerp(from, marker.localPosition, 2f / 3);
			}
		}
		Make.Set(Make.Obj("AvatarSpline", region.transform, typeof(BezierSpline)).GetComponent<BezierSpline>(), "points", path);
		// One factory above the levels, falling at a share of the region's stars; the first region's at 10.
		region.Factories.Add(Factory(region.transform, index == 0 ? 10 : 2, (FactoryColor)(index % 3)));
		return region;
	}

	/// <summary>
	/// A level button (tagged and with a collider, so the map camera's ray cast finds it under a tap) with its three
	/// star marks and the view that shows it locked.
	/// </summary>
	public static GameObject LevelButton<T>(GameObject go) where T : LevelButton
	{
		Make.Add<BoxCollider>(go);
		go.tag = "LevelButton";
		var button = Make.Add<T>(go);
		button.Stars = Enumerable.Range(1, 3).Select(i => Make.Obj("Star" + i, go.transform)).ToArray();
		button.LockedView = Make.Obj("Locked", go.transform);
		return go;
	}

	/// <summary>
	/// A Happy Monster factory: its star counter, its intact parts and smoke under the animated root (which plays its
	/// destruction and calls the factory back at its frames), the garden and base pad, the effects its animation
	/// events switch, and the rewards it grants. Tagged "Clickable", so a tap opens its rewards preview.
	/// </summary>
	static HappyMonsterFactory Factory(Transform region, int stars, FactoryColor color)
	{
		var go = Make.Obj("Factory", region, typeof(BoxCollider));
		go.tag = "Clickable";
		go.transform.localPosition = new Vector3(0, 7.5f, 0);
		go.GetComponent<BoxCollider>().size = new Vector3(2, 2, 2);
		var factory = Make.Add<HappyMonsterFactory>(go);
		factory.Color = color;
		factory.StarsThreshold = stars;
		factory.Rewards.Add(new HappyMonsterFactoryReward { Type = RewardType.HardCurrency, Amount = 10 });
		factory.Rewards.Add(new HappyMonsterFactoryReward { Type = RewardType.Lifes, Amount = 1 });
		factory.StarCounter = Make.Add<TextMeshPro>(Make.Obj("StarCounter", go.transform));
		var animated = Make.Obj("FactoryRoot", go.transform, typeof(ObjectMove), typeof(ObjectRotate));
		factory.FactoryRootAnimator = Make.Add<Animator>(animated);
		factory.FactoryRootAnimator.runtimeAnimatorController = FactoryAnimator();
		var events = Make.Add<AttachAnimationEvents>(animated);
		Make.Set(events, "clipName", "Destroyed");
		Make.Set(events, "callbacks", new List<AttachAnimationEvents.FrameCallback>
		{
			FrameCallback(15, factory.AnimationShowGarden),
			FrameCallback(-1, factory.AnimationFinished),
		});
		factory.TB_HMC_Factory_Main = Make.Obj("Main", animated.transform);
		factory.TB_HMC_Factory_Sign = Make.Obj("Sign", animated.transform);
		factory.TB_HMC_Factory_Stack_R = Make.Obj("StackR", animated.transform);
		factory.TB_HMC_Factory_Stack_L = Make.Obj("StackL", animated.transform);
		factory.TB_HMC_Factory_Stack_R_Damaged = Make.Obj("StackRDamaged", animated.transform);
		factory.TB_HMC_Factory_Stack_L_Damaged = Make.Obj("StackLDamaged", animated.transform);
		factory.FactorySmoke = Make.Obj("Smoke", go.transform);
		factory.FactoryDestroyFX = Make.Obj("DestroyFX", go.transform);
		factory.FX_SmokeLPuffDamaged = Make.Obj("SmokeLPuff", go.transform);
		factory.FX_SmokeRPuffDamaged = Make.Obj("SmokeRPuff", go.transform);
		factory.GardenTransform = Make.Obj("Garden", go.transform).transform;
		factory.BasePad = Make.Obj("BasePad", go.transform);
		return factory;
	}

	static AttachAnimationEvents.FrameCallback FrameCallback(int frame, UnityEngine.Events.UnityAction call)
	{
		var callback = new AttachAnimationEvents.FrameCallback { frame = frame, callback = new UnityEngine.Events.UnityEvent() };
		callback.callback.AddListener(call);
		return callback;
	}

	/// <summary>A factory's animator: it idles; "Intro" plays its intro, the "Destroyed" flag its destruction.</summary>
	static RuntimeAnimatorController FactoryAnimator()
	{
		return new RuntimeAnimatorController()
			.AddParameter("Intro", AnimatorControllerParameterType.Trigger).AddParameter("Destroyed", AnimatorControllerParameterType.Bool)
			.AddState("Idle", loop: true).AddState("Intro").AddState("Destroyed").AddState("Gone", loop: true)
			.AddTransition(null, "Intro", "Intro").AddTransition("Intro", "Idle")
			.AddTransition("Idle", "Destroyed", "Destroyed", 1).AddTransition("Destroyed", "Gone");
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
}
