using System;
using System.IO;
using SharedCore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The start's input lines as a person acts (tap on the map, drag, pinch, pause, resume) and the engine's mends they rest on.</summary>
	public class InputTests
	{
		/// <summary>A first start shown the map, as the title's Play does on a later start.</summary>
		static GameRun ToMap()
		{
			var run = new GameRun();
			Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
			UIAssistant.Instance.ShowMap(false);
			Assert.True(run.Play(300, "+0 wait Map3D", "+30 wait Map3D"));
			return run;
		}

		[Fact]
		public void ALevelButtonTappedByNameOpensItsPopup()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToMap())
			{
				Assert.True(MapScreen.Instance.gameObject.activeInHierarchy);
				Assert.True(run.Play(300, "+0 tap Marker_1/1", "+0 wait LevelSelectedPopup/Play"));
			}
		}

		[Fact]
		public void ADragMovesAndAPinchZoomsTheMap()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToMap())
			{
				var map = MapAssistant.Camera;
				Assert.True(run.Play(100, "+0 pinch 2") && run.Until(() => map.curZoom == 1 && !map.bTransInProgress, 300));
				var before = map.MainCamera.transform.position;
				Assert.True(run.Play(100, "+0 drag 540 900 300 1100"));
				Assert.True(map.MainCamera.transform.position.x > before.x + 1);
				Assert.True(run.Play(100, "+0 pinch 0.4") && run.Until(() => map.curZoom == 0, 300));
			}
		}

		[Fact]
		public void PauseAndResumeReachTheGamesHandlers()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				var log = new StringWriter();
				var console = Console.Out;
				Console.SetOut(log);
				try
				{
					Assert.True(run.Play(10, "+0 pause"));
				}
				finally
				{
					Console.SetOut(console);
				}
				// Game.OnApplicationPause signals the app's activation to Facebook.
				Assert.Contains("fb_mobile_activate_app", log.ToString());
				// BackendService.OnApplicationFocus fetches the saved profile again.
				bool retrieved = false;
				Messenger.AddListener<PlayerProfile>(BackendService.OnPlayerProfileRetrieved, p => retrieved = true);
				Assert.True(run.Play(10, "+0 resume") && run.Until(() => retrieved, 300));
			}
		}

		[Fact]
		public void AThrowingClickHandlerDoesNotEndTheRun()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				var thrower = new GameObject("Thrower", typeof(Button));
				thrower.GetComponent<Button>().onClick.AddListener(() => throw new InvalidOperationException("click"));
				// Its exception is logged and kept (a run's test sees it and, as here, may clear it); the run goes on.
				Engine.Tap(thrower);
				Assert.Contains(Engine.Errors, e => e.Message == "click");
				Engine.Errors.Clear();
				Assert.True(run.Play(1500, "+0 click TitleScreen/Play", "+0 wait board"));
			}
		}

		[Fact]
		public void AClonedAnimatorKeepsItsStateAndItsStateEventsFire()
		{
			if (Isolated.Elsewhere(this))
				return;
			Engine.Reset();
			var prefab = Engine.CreatePrefab("Intro");
			prefab.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
				.AddState("Intro", behaviours: new LoadingScreenIntroBehaviour()).AddState("Idle", loop: true).AddTransition("Intro", "Idle");
			bool finished = false;
			Messenger.AddListener(LoadingScreenIntroBehaviour.LoadingScreenIntroFinished, () => finished = true);
			var clone = UnityEngine.Object.Instantiate(prefab).GetComponent<Animator>();
			Assert.True(clone.GetCurrentAnimatorStateInfo(0).IsName("Intro"));
			Assert.True(Engine.RunUntil(() => finished, 100));
			Assert.True(clone.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
		}
	}
}
