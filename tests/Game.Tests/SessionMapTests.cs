using System;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;
	using Task = SharedCore.Task;

	/// <summary>
	/// The session around a level (scoring, pause, retry, tutorials, level loading) and the world map (the avatar's walk
	/// after a win, the task chains behind its flows, the timed events), through the game as the start
	/// joins it (seed 1: level 1 is won by two swaps, the second with one more match in its cascade).
	/// </summary>
	public class SessionMapTests
	{
		[Fact]
		public void EachMatchOfAMoveScoresMoreThanTheOneBeforeAndTheWinKeepsScoreAndStars()
		{
			if (Isolated.Elsewhere(this))
				return;
			var scores = new List<int>();
			using (var run = GameRun.ToBoard())
			{
				Messenger.AddListener<Solution>(Board.OnMatchedSolution, s => scores.Add(ScoreAssistant.Instance.Score.Value));
				run.WinLevelOne();
				// Three chips make 25 each; the n-th match of one move multiplies that by n.
				Assert.Equal(new[] { 75, 150, 300 }, scores);
				var level = ProfileAssistant.Instance.LocalProfile.LevelProgression[1];
				Assert.Equal(300, level.Score);
				// Level 1: one star from its target 300, two from 800.
				Assert.Equal(1, level.Stars);
			}
		}

		[Fact]
		public void AfterAWinTheAvatarWalksToTheNextLevelAndItsPopupOpens()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.Won())
			{
				Assert.True(run.Play(600, "+0 click YouWin/Continue", "+0 wait LevelSelectedPopup/Play"));
				Assert.Equal(2, MapAvatarsAssistant.Instance.CurrentAvatarLevelId);
				Assert.Equal(2, Level.Selected.LevelNumber);
				var marker = RegionsAssistant.Instance.Regions[0].Levels[1].transform.position;
				Assert.True(Vector3.Distance(marker, MapAvatarsAssistant.Instance.PlayerAvatar.transform.position) < 0.01f);
				// The popup shows the level's number and name in English.
				var popup = GameObject.Find("LevelSelectedPopup").transform;
				Assert.Equal("Level 2", popup.Find("Number").GetComponent<TMP_Text>().text);
				Assert.Equal("Level 2", popup.Find("Name").GetComponent<TMP_Text>().text);
				// Every level on the map has its name's term (a shipped level's file names it Level_<number>).
				Assert.All(RegionsAssistant.Instance.Regions.SelectMany(r => r.Levels), b => Assert.True(I2.Loc.LocalizationManager.TryGetTermTranslation("Level_" + b.Level_id, out _)));
			}
		}

		[Fact]
		public void QuitFromThePausePageEndsTheSessionAndShowsTheMap()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				// Paused on the first frame level 1's board shows, before the objects shown with it have had their Start.
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 wait PauseButton/Pause",
					"+0 click PauseButton/Pause", "+0 click Pause/Quit", "+0 wait Map3D"));
				Assert.Null(SessionAssistant.Instance.CurrentSession);
				Assert.False(SessionAssistant.Instance.IsPlaying);
				Assert.Equal(1, ProfileAssistant.Instance.LocalProfile.MaxLevel);
				Assert.True(run.Play(600, "+0 tap Marker_1/1", "+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Play", "+0 wait board"));
			}
		}

		[Fact]
		public void RetryAfterALossStartsTheLevelAgainWithItsMovesAndNoScore()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToBoard())
			{
				Board.Active.Level.TargetScore = 100000;
				SessionAssistant.Instance.CurrentSession._moveCount = 1;
				Assert.True(run.Play(1500, "+0 swipe 5 0 5 1", "+5 wait NoMoreMoves", "+0 click NoMoreMoves/GiveUp", "+5 wait YouLose"));
				Assert.Equal(1, ProfileAssistant.Instance.LocalProfile.MaxLevel);
				Assert.True(run.Play(1500, "+0 click YouLose/Retry", "+5 wait board"));
				Assert.Equal(10, SessionAssistant.Instance.CurrentSession.MovesCount);
				Assert.Equal(0, ScoreAssistant.Instance.Score.Value);
				Assert.Equal("FieldPauseButton", UIAssistant.Instance.GetCurrentPage());
			}
		}

		[Fact]
		public void ABoardsTutorialStepHoldsItsScenarioUntilTheClick()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Level.Selected.Boards[0].ScenarioData = new List<ScenarioData> { new WaitClickData() };
				Assert.True(run.Play(1500, "+0 click TitleScreen/Play", "+0 wait SkipButton", "+30 wait SkipButton"));
				Assert.True(CutSceneManager.isPlaying);
				Assert.True(run.Play(60, "+0 click SkipButton", "+5 wait board"));
				Assert.False(CutSceneManager.isPlaying);
				Assert.False(CutSceneManager.Instance.skip_button.gameObject.activeSelf);
			}
		}

		[Fact]
		public void TheHappyHourEventFromTheCdnIsActiveOnTheNextStart()
		{
			if (Isolated.Elsewhere(this))
				return;
			string data;
			using (var run = new GameRun())
			{
				data = run.Data;
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+60 wait TitleScreen/Play"));
			}
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				var active = LimitedTimeEventAssistant.Instance.GetFirstActiveEvent(LimitedTimeEventAssistant.EventType.HappyHour);
				Assert.IsType<HappyHourEventAssistant.HappyHourEvent>(active);
				Assert.Equal("1", active.Id);
				Assert.True(HappyHourEventAssistant.HappyHourEventRewardClaimable());
			}
		}

		[Fact]
		public void LevelTwoLoadsFromTheManifest()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				// Past level 2 (set on the loaded profile), the player is outside the level-2 experiment: the shipped level is read.
				Messenger.AddListener(BackendService.OnLocalProfileLoaded, () => BackendService.Instance.LocalProfile.MaxLevel = 3);
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				LevelData level = null;
				Level.GetLevel(2, l => level = l);
				Assert.True(run.Until(() => level != null, 300));
				Assert.Equal(new object[] { "Level_2", 2, 12, 1, 7 }, new object[] { level.Name, level.LevelNumber, level.MoveCount, level.ConfigVersion, level.Boards[0].Width });
			}
		}

		/// <summary>The shape of the map's chains (RegionsAssistant, MapAvatarsAssistant): a step held by a lock, a marker
		/// with steps placed before it and under it, a wait in seconds, and a side step alongside.</summary>
		[Fact]
		public void TaskStepsRunInOrderWaitForTheirBlocksAndACancelDropsTheRestOfTheChain()
		{
			var log = new List<string>();
			bool locked = true;
			var root = new Task("Root");
			var chain = new Task("Chain");
			root.also(chain);
			chain.then(new BlockWhile(() => locked));
			chain.then("Walk", (t, dt) => { log.Add("walk"); return true; }, true);
			chain.then("Post", true);
			chain.before("Post", new Task("Wait", new BlockForSeconds(1)));
			chain.getDeep("Post").then("Dialog", (t, dt) => { log.Add("dialog at " + chain.elapsed()); return true; }, true);
			chain.also("Side", (t, dt) => { log.Add("side"); return true; });
			for (int i = 0; i < 5; i++)
				root.update(0.25);
			Assert.Equal(new[] { "side" }, log);
			locked = false;
			for (int i = 0; i < 8; i++)
				root.update(0.25);
			Assert.Equal(new[] { "side", "walk", "dialog at 2.25" }, log);
			Assert.True(chain.finished());

			// A step that fails cancels the steps after it and its chain; the root goes on with its other chains.
			var failing = new Task("Failing");
			bool cancelled = false;
			failing.onCancel += t => cancelled = true;
			root.also(failing);
			failing.then("Throw", (t, dt) => throw new InvalidOperationException("step failed"), true);
			failing.then("After", (t, dt) => { log.Add("after"); return true; }, true);
			root.also("Other", (t, dt) => { log.Add("other"); return true; });
			root.update(0.25);
			root.update(0.25);
			Assert.True(cancelled);
			Assert.DoesNotContain("after", log);
			Assert.Contains("other", log);
		}
	}
}
