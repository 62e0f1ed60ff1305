/*
 * Checks the game's A/B experiments and its saved config fields by driving the game from a fresh
 * start. Every test first reruns itself through Isolated.Elsewhere, so each start gets clean
 * statics, then steps frames until ABTestManager reports it is initialised. Started brings a first
 * start to the title with experiment 2's level copy downloaded, and OpenLevelTwo opens level 2's
 * popup from there. The participant pair share one temp data folder: the unmarked method saves a
 * profile that the next fact's start reads back. Changed CDN copies and profile-load listeners set
 * up unusual inputs before the frames run.
 */
using System;
using System.IO;
using System.Linq;
using SyleRex.TG;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Mediator.Config;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// A/B experiments (ABTestManager, and the config stack's ExperimentsController reading the same CDN files) and the
	/// developer-tunable [Config] fields (ConfigManager), through the game as the start joins it. The CDN ships two
	/// experiments: 1 sets the happy hour's minutes through TGConfig (ExperimentsController's scale: exposure 50 of 100,
	/// type "number"), 2 swaps level 2 for a copy with 15 moves (ABTestManager's scale: exposure 1 of 1; type "binary";
	/// new players: max_level &lt; 3; entered when level 2 starts).
	/// </summary>
	public class ExperimentTests
	{
		/// <summary>
		/// Level 2's treatment path, also used as the folder under experiment 2's asset directory
		/// where the downloaded copy lands.
		/// </summary>
		const string LevelTwo = "map.regions.region_1.levels.level_2";

		static ABTestManager.Experiment Experiment(string id)
		{
			return ABTestManager.Instance.GetExperimentsCopy()[id];
		}

		static bool LevelTwoDownloaded()
		{
			// Only the folder's existence is checked here; the first fact separately asserts that
			// it holds exactly one json file.
			return Directory.Exists(ABTestManager.AssetPath + "/2/" + LevelTwo);
		}

		/// <summary>A first start to the title, with the experiments read and level 2's copy downloaded.</summary>
		static GameRun Started()
		{
			var run = new GameRun();
			Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
			// Init can come before the download finishes, so both conditions are polled together
			// within the same frame budget.
			Assert.True(run.Until(() => ABTestManager.IsInit && LevelTwoDownloaded(), 10000));
			return run;
		}

		static void OpenLevelTwo(GameRun run)
		{
			// Raising MaxLevel to 2 opens level 2 and sets lives in the profile before the dialog
			// opens; Levels[1] is level 2 because the list is zero-based.
			ProfileAssistant.Instance.LocalProfile.MaxLevel = 2;
			ProfileAssistant.Instance.LocalProfile["life"] = 5;
			RegionsAssistant.Instance.Regions[0].Levels[1].OpenLevelDialog(false);
			Assert.True(run.Play(600, "+0 wait LevelSelectedPopup/Play"));
		}

		[Fact]
		public void AfterLoginTheExperimentsAreReadAndANewPlayerIsDrawnIntoTheLevelExperiment()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (Started())
			{
				// Keys are sorted so the comparison does not depend on the collection's order.
				Assert.Equal(new[] { "1", "2" }, ABTestManager.Instance.GetExperimentsCopy().Keys.OrderBy(k => k));
				var experiment = Experiment("2");
				Assert.True(experiment.IsParticipating);
				// With exposure 1 of 1 and a new player (max_level below 3), the draw always lands
				// in variant "1".
				Assert.Equal("1", experiment.Variants.Single(v => v.IsParticipating).Id);
				Assert.Single(Directory.GetFiles(ABTestManager.AssetPath + "/2/" + LevelTwo, "*.json"));
			}
		}

		/// <summary>The shipped CDN with two experiments more: 3 has a plain file as its asset, 4's variant no distribution.</summary>
		static string CdnWithTwoMoreExperiments()
		{
			var cdn = GameRun.ShippedCdnCopy();
			var list = cdn + "/experiments/experiments.json";
			// Appends ids 3 and 4 before the list's closing " ]"; if that exact text is absent,
			// Replace changes nothing and both experiments are simply missing.
			File.WriteAllText(list, File.ReadAllText(list).Replace(" ]", ", { \"id\": 3 }, { \"id\": 4 } ]"));
			// Composite format string in which doubled braces are literal braces, {0} is the id
			// and {1} an optional field; for id 3, {1} becomes "distribution": 100 followed by a
			// comma, and for id 4 it is empty.
			const string config = "{{ \"id\": {0}, \"name\": \"n{0}\", \"settings\": {{ \"exposure\": 1, \"minVersion\": \"1.0.0\" }}, \"data\": {{ \"variants\": " +
				"[ {{ \"id\": 1, \"name\": \"v\", {1}\"treatments\": [ {{ \"path\": \"notes.txt\", \"type\": \"binary\", \"value\": " +
				"{{ \"location\": \"notes.txt\", \"name\": \"notes.txt\", \"fileid\": 1, \"sha256\": \"-\", \"version\": 1 }} }} ] }} ] }} }}";
			foreach (var id in new[] { 3, 4 })
			{
				Directory.CreateDirectory(cdn + "/experiments/" + id);
				File.WriteAllText(cdn + "/experiments/" + id + "/config.json", string.Format(config, id, id == 3 ? "\"distribution\": 100, " : ""));
				File.WriteAllText(cdn + "/experiments/" + id + "/notes.txt", "notes");
			}
			return cdn;
		}

		[Fact]
		public void AnExperimentThatFailsToParseLeavesTheOthersAndAPlainFileAssetIsSaved()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun(cdn: CdnWithTwoMoreExperiments()))
			{
				// Experiment 4's parse throws, as the engine logs it.
				Assert.Throws<Xunit.Sdk.XunitException>(() => run.Until(() => ABTestManager.IsInit, 10000));
				Engine.Errors.Clear();
				Assert.True(run.Until(() => ABTestManager.IsInit && File.Exists(ABTestManager.AssetPath + "/3/notes.txt"), 10000));
				// The unparseable experiment 4 is dropped while 3 and the shipped two remain.
				Assert.Equal(new[] { "1", "2", "3" }, ABTestManager.Instance.GetExperimentsCopy().Keys.OrderBy(k => k));
			}
		}

		[Fact]
		public void APlayerOutsideTheSegmentIsNotDrawn()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				// The listener is added before any frame runs, so MaxLevel 3 is set as the profile
				// loads; that puts the player outside max_level below 3, leaving them neither
				// drawn nor excluded.
				SharedCore.Messenger.AddListener(BackendService.OnLocalProfileLoaded, () => BackendService.Instance.LocalProfile.MaxLevel = 3);
				Assert.True(run.Until(() => ABTestManager.IsInit, 10000));
				Assert.False(Experiment("2").IsParticipating);
				Assert.False(Experiment("2").IsExcluded);
			}
		}

		[Fact]
		public void TheLevelExperimentsCopyReplacesTheShippedLevel()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = Started())
			{
				OpenLevelTwo(run);
				Assert.Equal(2, Level.Selected.LevelNumber);
				Assert.Equal(15, Level.Selected.MoveCount);
				Assert.Equal(LevelTwo, Level.Selected.ExperimentTreatmentPath);
				Assert.Equal(2, Level.Selected.ConfigVersion);
			}
		}

		/// <summary>The data folder of the participant's two starts, each in a process of its own (a folder to a test run).</summary>
		static readonly string Participant = Path.Combine(Path.GetTempPath(), "game-run-participant-" + Environment.ProcessId);

		/// <summary>The first start of the test below: a participant selects level 2 (its copy) and leaves.</summary>
		public void AParticipantSelectsTheExperimentsLevel()
		{
			// Clears what an earlier run with the same process id left behind, so this start
			// counts as a first start.
			if (Directory.Exists(Participant))
				Directory.Delete(Participant, true);
			Directory.CreateDirectory(Participant);
			using (var run = new GameRun(Participant))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(() => ABTestManager.IsInit && LevelTwoDownloaded(), 10000));
				OpenLevelTwo(run);
				Assert.Equal(15, Level.Selected.MoveCount);
				// Saving lets the following fact's start find level 2 already selected.
				ProfileAssistant.Instance.SaveLocalProfile();
			}
		}

		[Fact]
		public void AParticipantsNextStartWithTheExperimentsLevelSelectedPlaysItsCopy()
		{
			// Here Elsewhere first runs the setup method in a context of its own, then this test
			// in another; inside a fresh context the first call returns false and short-circuits,
			// so the test goes on.
			if (Isolated.Elsewhere(this, nameof(AParticipantSelectsTheExperimentsLevel)) && Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun(Participant))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(() => ABTestManager.IsInit, 10000));
				// The selection comes from the saved profile, before any popup is opened.
				Assert.Equal(2, Level.Selected.LevelNumber);
				OpenLevelTwo(run);
				Assert.Equal(15, Level.Selected.MoveCount);
			}
		}

		[Fact]
		public void EnteringTheExperimentIsReportedWhenItsLevelStartsNotWhenItIsSelected()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = Started())
			{
				OpenLevelTwo(run);
				Assert.DoesNotContain("2", ProfileAssistant.Instance.LocalProfile.ABTestExperimentList);
				// "+20" waits twenty frames before the click, and the board must appear before
				// entry into experiment 2 is recorded.
				Assert.True(run.Play(1500, "+20 click LevelSelectedPopup/Play", "+5 wait board"));
				Assert.Contains("2", ProfileAssistant.Instance.LocalProfile.ABTestExperimentList);
				Assert.True(Experiment("2").HasSentEnteredEvent);
			}
		}

		[Fact]
		public void TheConfigStackAppliesTheShippedExperimentOnTheNextStart()
		{
			if (Isolated.Elsewhere(this))
				return;
			string data;
			// The first start only fetches the experiments; its data folder is reused so the
			// second start's config stack can apply them.
			using (var run = Started())
				data = run.Data;
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				var experiment = ConfigController.Experiments.ItemsList.Single(e => e.Id == 1);
				Assert.Contains(experiment.Participation, new[] { ParticipationEnum.PARTICIPATE, ParticipationEnum.NOT_PARTICIPATE });
				// With exposure 50 of 100 either outcome is accepted: variant 2 expects 60
				// minutes, and any other variant or non-participation expects 30.
				float minutes = experiment.Participation == ParticipationEnum.PARTICIPATE ? experiment.Variant == 2 ? 60 : 30 : 30;
				Assert.Equal(minutes, TGConfig.GetFloat("features.happy_hour.unlimited_lives_minutes"));
			}
		}

		[Fact]
		public void ConfigFieldsAreSavedEncryptedAndReadBack()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				var config = ConfigManager.Instance;
				config.OverwriteSave();
				// The field's name must not appear in the saved file's plain text.
				Assert.DoesNotContain("ChipCollectFlyToGoalSpeed", File.ReadAllText(run.Data + "/Config.txt"));
				ChipCollector.ChipCollectFlyToGoalSpeed = 20f;
				// Loading overwrites the changed 20 with the saved value, 12.
				config.LoadFromConfig();
				Assert.Equal(12f, ChipCollector.ChipCollectFlyToGoalSpeed);
			}
		}
	}
}
