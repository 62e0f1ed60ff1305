using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// The game as the start joins it (player/): the backend and CDN stand-ins, the scenes and prefabs, the preload
	/// scene, and frames driven by input lines in the start's own format.
	/// </summary>
	sealed class GameRun : IDisposable
	{
		public readonly string Data;
		int frame;

		/// <summary>A start with that data folder (a new one when null) and seed; cdn: the folder the CDN serves (default
		/// assets/Cdn); server: the backend's state file, which runs on other data folders may share (default: in the data
		/// folder).</summary>
		public GameRun(string data = null, int seed = 1, string cdn = null, string server = null)
		{
			Engine.Reset();
			Data = data ?? Directory.CreateTempSubdirectory("game-run").FullName;
			Engine.DataPath = Data;
			Engine.Seed = seed;
			Servers.Start(cdn ?? Path.Combine(Engine.AssetsPath, "Cdn"), server);
			Prefabs.Register();
			Scenes.Register();
			Scenes.BuildPreload();
		}

		/// <summary>A copy of the shipped CDN folder (assets/Cdn) in a new temporary folder, for a run to serve it changed.</summary>
		public static string ShippedCdnCopy()
		{
			var source = Path.Combine(Engine.AssetsPath, "Cdn");
			var dir = Directory.CreateTempSubdirectory("cdn").FullName;
			foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				var copy = Path.Combine(dir, Path.GetRelativePath(source, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			return dir;
		}

		/// <summary>After a level popup's Play, the lines to its board as a player goes: Go first where the boost screen shows.</summary>
		public static readonly string[] PastTheBoostScreen = { "+0 wait board|LevelStartDescription/Go", "+30 click LevelStartDescription/Go", "+0 wait board" };

		/// <summary>A first start (seed 1), played from the title screen to the board of level 1, its tutorial left out.</summary>
		public static GameRun ToBoard()
		{
			var run = new GameRun();
			Xunit.Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
			Level.Selected.Boards[0].ScenarioData = null;
			Xunit.Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait board"));
			return run;
		}

		/// <summary>On level 1's board (seed 1), wins it: two swaps, the second with one more match in its cascade.</summary>
		public void WinLevelOne()
		{
			Xunit.Assert.True(Play(1500, "+0 swipe 5 0 5 1", "+5 wait board", "+0 swipe 3 1 3 2", "+5 wait YouWin"));
		}

		/// <summary>A first start (seed 1) with level 1 won, on its YouWin page.</summary>
		public static GameRun Won()
		{
			var run = ToBoard();
			run.WinLevelOne();
			return run;
		}

		/// <summary>A start of a player past the first level's flow (server: as the constructor's), from the title to the map.</summary>
		public static GameRun ToMap(string server = null)
		{
			var run = new GameRun(server: server);
			Xunit.Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
			PlayerPrefs.SetInt("FirstTimeLevelOneFlag", 1);
			Xunit.Assert.True(run.Play(600, "+0 click TitleScreen/Play", "+0 wait MapScreenTopBar/Gold"));
			return run;
		}

		/// <summary>A returning player's start on that run (the first level's flow behind, as an earlier start saved it), from
		/// the title to the map; profile: run on the profile as it loads (as BackendService holds it; it may come in before
		/// the other services wake), as a saved profile would have it; title: run on the title, before its Play.</summary>
		public static GameRun ToMap(GameRun run, Action<PlayerProfile> profile, Action title = null)
		{
			PlayerPrefs.SetInt("FirstTimeLevelOneFlag", 1);
			SharedCore.Messenger.AddListener(BackendService.OnLocalProfileLoaded, () => profile(BackendService.Instance.LocalProfile));
			Xunit.Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
			if (title != null)
				title();
			Xunit.Assert.True(run.Play(600, "+0 click TitleScreen/Play", "+0 wait MapScreenTopBar/Gold"));
			return run;
		}

		/// <summary>Runs the lines (frames relative to now, "+N") to their end; false if they are not done in time.</summary>
		public bool Play(int maxFrames, params string[] lines)
		{
			var script = new Script(lines);
			int start = frame;
			for (; frame - start < maxFrames && !script.Done; frame++)
				Step(() => script.Run(frame));
			return script.Done;
		}

		/// <summary>Runs frames until the condition holds; false if it does not within maxFrames.</summary>
		public bool Until(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++, frame++)
			{
				if (condition())
					return true;
				Step();
			}
			return condition();
		}

		/// <summary>A frame; an exception the game threw in it (logged and kept, as the engine does) fails the test.</summary>
		static void Step(Action input = null)
		{
			Engine.Step(input);
			if (Engine.Errors.Count > 0)
				throw new Xunit.Sdk.XunitException("The game threw: " + Engine.Errors[0]);
		}

		/// <summary>
		/// Lets the requests in flight come back while the game still runs. The servers and objects stay until the next
		/// run's Engine.Reset: an answer arriving after its game is gone would find no dispatcher to run it on.
		/// </summary>
		public void Dispose()
		{
			var until = DateTime.UtcNow.AddMilliseconds(300);
			while (DateTime.UtcNow < until)
				Step();
		}
	}
}
