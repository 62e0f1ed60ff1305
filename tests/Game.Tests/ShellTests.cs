using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The shell of the game, run from the start: first-launch flow, settings, sound, localization, pools, dev settings and tools.</summary>
	public class ShellTests
	{
		/// <summary>Level 1 won and level 2's popup closed, then the settings page from the map's top bar.</summary>
		static GameRun InSettings()
		{
			var run = GameRun.Won();
			Assert.True(run.Play(1000, "+0 click YouWin/Continue", "+0 wait LevelSelectedPopup/Close", "+20 click LevelSelectedPopup/Close",
				"+0 wait MapScreenTopBar/Settings", "+0 click MapScreenTopBar/Settings"));
			return run;
		}

		static AudioSource Music()
		{
			return AudioAssistant.Instance.GetComponents<AudioSource>()[0];
		}

		static bool Playing(string track)
		{
			return Music().isPlaying && Music().clip.name == track;
		}

		[Fact]
		public void ASecondStartAfterLevelOneIsWonOpensTheMap()
		{
			if (Isolated.Elsewhere(this))
				return;
			string data;
			using (var run = GameRun.Won())
				data = run.Data;
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 wait Map3D", "+30 wait Map3D"));
				Assert.True(MapScreen.Instance.gameObject.activeInHierarchy);
				Assert.Null(SessionAssistant.Instance.CurrentSession);
			}
		}

		[Fact]
		public void TheSettingsMuteMusicAndEffectsUntilTheNextStartAndHelpOpensTheHelpUrl()
		{
			if (Isolated.Elsewhere(this))
				return;
			string data;
			using (var run = InSettings())
			{
				data = run.Data;
				var urls = new List<string>();
				Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("Application.OpenURL")) urls.Add(text); };
				Assert.True(run.Play(600, "+0 click Settings/Music", "+0 click Settings/Effects", "+0 click Settings/Help"));
				Assert.Equal(new[] { "Application.OpenURL: https://help.example" }, urls);
			}
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+30 wait TitleScreen/Play"));
				Assert.True(AudioAssistant.Instance.muteMusic && AudioAssistant.Instance.muteEffects);
				Assert.False(Music().isPlaying);
			}
		}

		[Fact]
		public void FiveClicksOnTheDebugPagesButtonSendABugReport()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = InSettings())
			{
				Assert.True(run.Play(600, "+0 click Settings/Debug", "+0 click Debug/BugReport", "+0 click Debug/BugReport", "+0 click Debug/BugReport",
					"+0 click Debug/BugReport", "+0 click Debug/BugReport"));
				Assert.StartsWith("DID:", GameObject.Find("Output").GetComponent<UnityEngine.UI.Text>().text);
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void TheScoreBubblesOfLevelOneAreBackInTheirPoolInLevelTwo()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.Won())
			{
				Assert.True(run.Play(1500, "+0 click YouWin/Continue", "+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Play", "+5 wait board"));
				Assert.Equal(2, Board.Active.LevelNumber);
				Assert.Empty(Object.FindObjectsOfType<ScoreBubble>());
			}
		}

		[Fact]
		public void ASettingSavedInConfigTxtIsItsFieldsValueAtTheStart()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				// Saved by an earlier start: pooling off, chips falling the simple way.
				new TBDataAssistant().SaveConfigString("{'ClassInfo':[{'ClassName':'ObjectPoolManager','Fields':{'ObjectPoolEnabled':{'Value':'False'}}},"
					+ "{'ClassName':'ChipViewComponent','Fields':{'FallingType':{'Value':'Simple'}}}]}");
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 wait board", "+0 swipe 5 0 5 1"));
				Assert.Equal(ChipViewComponent.EFallingType.Simple, ChipViewComponent.FallingType);
				Assert.False(ObjectPoolManager.ObjectPoolEnabled);
				// With no pools, the match's score bubble is a plain copy of its prefab.
				Assert.True(run.Until(() => Object.FindObjectsOfType<ScoreBubble>().Any(), 300));
				// The simple fall fills the holes, and the chips destroyed in place of their recycle leave the board: it settles and
				// the level plays on to its win.
				Assert.True(run.Play(1500, "+0 wait board", "+0 swipe 3 1 3 2", "+0 wait YouWin"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void EachPagePlaysItsMusicAndAColourBombItsCascadeSounds()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(() => Playing("Map"), 300));
				// A track's own volume holds once its fade-in ends.
				AudioAssistant.Instance.tracks.Find(t => t.name == "GamePlay").volume = 0.5f;
				Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait board"));
				Assert.True(run.Until(() => Playing("GamePlay"), 300));
				Assert.True(run.Until(() => Music().volume >= 0.5f, 120));
				Assert.Equal(0.5f, Music().volume);

				// A red colour bomb in a row of three reds: crushed, it zaps the reds with its cascade sounds.
				Board.Active.Level.TargetScore = 100000;
				string[] rows = { "RGBYRG", "BYRGBY", "RGBYRG", "BYRGBY", "RGBYRG", "RRYGBY" };
				for (int y = 0; y < rows.Length; y++)
					for (int x = 0; x < rows[y].Length; x++)
						Board.Active.CreateChip(x, y, rows[y][x] == 'R' ? ChipColor.Red : rows[y][x] == 'G' ? ChipColor.Green : rows[y][x] == 'B' ? ChipColor.Blue : ChipColor.Yellow, 0);
				Board.Active.CreateChip(2, 5, ChipColor.Red, 8);
				Assert.True(run.Until(() => AudioAssistant.cascadeIndex > 0, 600));
				Assert.True(run.Play(600, "+0 wait board"));
				Assert.Empty(Engine.Errors);
			}
		}

		[Fact]
		public void TheFpsDisplayShowsTheFrameRateAgainstItsTarget()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(() => GameObject.Find("FPS").GetComponent<TMP_Text>().text.EndsWith("Trg:30"), 100));
			}
		}
	}
}
