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
		/// <summary>A first start, with level 1 won by two swaps (seed 1).</summary>
		static GameRun Won()
		{
			var run = GameRun.ToBoard();
			Assert.True(run.Play(1500, "+0 swipe 5 0 5 1", "+5 wait board", "+0 swipe 3 1 3 2", "+5 wait YouWin"));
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
			using (var run = Won())
				data = run.Data;
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 wait Map3D", "+30 wait Map3D"));
				Assert.Equal(UIAssistant.MapPage, UIAssistant.Instance.GetCurrentPage());
				Assert.Null(SessionAssistant.Instance.CurrentSession);
			}
		}

		[Fact]
		public void TheLevelPopupShowsTheLevelsNumberAndNameInEnglish()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = Won())
			{
				Assert.True(run.Play(600, "+0 click YouWin/Continue", "+0 wait LevelSelectedPopup/Play"));
				var popup = GameObject.Find("LevelSelectedPopup").transform;
				Assert.Equal("Level 2", popup.Find("Number").GetComponent<TMP_Text>().text);
				Assert.Equal("Level 2", popup.Find("Name").GetComponent<TMP_Text>().text);
			}
		}

		[Fact]
		public void TheScoreBubblesOfLevelOneAreBackInTheirPoolInLevelTwo()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = Won())
			{
				Assert.True(run.Play(1500, "+0 click YouWin/Continue", "+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Play", "+5 wait board"));
				Assert.Equal(2, Board.Active.LevelNumber);
				Assert.Empty(Object.FindObjectsOfType<ScoreBubble>());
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
				Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait board"));
				Assert.True(run.Until(() => Playing("GamePlay"), 300));

				// A red colour bomb in a row of three reds: crushed, it zaps the reds with its cascade sounds.
				Board.Active.Level.TargetScore = 100000;
				// The bomb's zap and crush effects are the board's prefabs; without them it plays with its effects off.
				var game = typeof(Board).Assembly.GetType("Game");
				game.GetField("disableVFX").SetValue(Object.FindObjectOfType(game), true);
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
	}
}
