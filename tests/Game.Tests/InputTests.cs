/*
 * Feeds input through GameRun scripts as a person would: a pinch and a drag on the map, then
 * pausing and resuming the app. The map test reads zoom and camera position from
 * MapAssistant.Camera. The pause test captures console output for the activation log line, then
 * listens for the profile broadcast that resuming brings.
 */
using System;
using System.IO;
using SharedCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The start's input lines as a person acts (drag and pinch on the map, pause, resume).</summary>
	public class InputTests
	{
		[Fact]
		public void ADragMovesAndAPinchZoomsTheMap()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToMap())
			{
				var map = MapAssistant.Camera;
				// A pinch of 2 must bring curZoom to 1 with its transition finished; the later
				// pinch of 0.4 must bring it back to 0.
				Assert.True(run.Play(100, "+0 pinch 2") && run.Until(() => map.curZoom == 1 && !map.bTransInProgress, 300));
				var before = map.MainCamera.transform.position;
				Assert.True(run.Play(100, "+0 drag 540 900 300 1100"));
				// Dragging from x 540 to 300 must move the camera more than one unit toward larger
				// x.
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
					// Restored in finally, so a failed pause does not leave the console captured
					// for later tests.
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
	}
}
