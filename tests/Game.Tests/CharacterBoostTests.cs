using System.Collections.Generic;
using System.Linq;
using Boosts;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// The levels with characters (7 to 12, seed 1): each starts from the same board, where swaps (2,1)-(2,2) and
	/// (3,3)-(3,4) fill the superfood meter, the superfood lands on one of the three chips of the character's colour, and
	/// swap (2,4)-(2,5) lines them up: the character eats it and its minigame runs as the board settles.
	/// </summary>
	public class CharacterBoostTests
	{
		/// <summary>The boost screen's tutorial (level 13) dismissed.</summary>
		static readonly string[] Tutorial = { "+0 wait Next", "+0 click Next" };

		const string FillMeter = "+0 swipe 2 1 2 2", Second = "+0 swipe 3 3 3 4", EatSuperfood = "+0 swipe 2 4 2 5";

		/// <summary>
		/// A start whose profile has reached the level and holds what prepare gives it (as a saved profile would), played
		/// from the level's popup (these lines first) to its board, or to the boost screen where the boosts are unlocked (to
		/// its tutorial's popup where it has one).
		/// </summary>
		internal static GameRun ToLevel(int level, System.Action<PlayerProfile> prepare = null, params string[] popup)
		{
			SharedCore.Messenger.AddListener(BackendService.OnLocalProfileLoaded, () =>
			{
				BackendService.Instance.LocalProfile.MaxLevel = level;
				if (prepare != null)
					prepare(BackendService.Instance.LocalProfile);
			});
			var run = new GameRun();
			Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
			RegionsAssistant.Instance.Regions[0].Levels[level - 1].OpenLevelDialog(false);
			Assert.True(run.Play(3000, new[] { "+0 wait LevelSelectedPopup/Play", "+20 wait LevelSelectedPopup/Play" }.Concat(popup)
				.Concat(new[] { "+0 click LevelSelectedPopup/Play", "+0 wait board|LevelStartDescription/Go|Next" }).ToArray()));
			return run;
		}

		static TBCharacter Character { get { return TBSessionAssistant.Instance.CurrentCharacter; } }

		static int Superfoods()
		{
			return Board.Active.GetSlots(allowChip: true).Count(s => s.Chip.PowerId == (int)SuperfoodAttribute.ChipType.SuperFood);
		}

		/// <summary>Plays the three swaps (or the last two); true once the character's minigame ran and the board took swipes (or the level was won) again.</summary>
		static bool EatAndPlay(GameRun run, bool first = true)
		{
			Assert.True(run.Play(3000, first ? FillMeter : "+0 wait board", "+0 wait board", Second, "+0 wait board"));
			Assert.True(Superfoods() > 0);
			Assert.True(run.Play(100, EatSuperfood));
			return run.Until(() => Character.HasActiveMinigame, 1500) && run.Play(3000, "+0 wait board|YouWin");
		}

		[Fact]
		public void BreckysBombsAndTheMatchesFillThePicnicBasketAndAMultiplierBesideAMatchTagsIt()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(7))
			{
				Assert.Equal(TBCharacter.ECharacter.Brecky, Character.CharacterID);
				var basket = (BasketBlock)Board.Active[5, 5].Block;
				Assert.True(run.Play(3000, FillMeter, "+0 wait board"));
				Assert.True(basket.Level < 16);
				Assert.Empty(MultiplierCallout.activeMultipliers);
				// The superfood's row starts beside the multiplier: its chips are tagged and their bonus called out.
				Assert.True(EatAndPlay(run, first: false));
				Assert.NotEmpty(MultiplierCallout.activeMultipliers);
				Assert.True(run.Play(3000, "+0 wait YouWin"));
				Assert.False(basket);
			}
		}

		/// <summary>The errors the game logs from now on.</summary>
		static List<string> Errors()
		{
			var errors = new List<string>();
			Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
			return errors;
		}

		[Fact]
		public void ASuperfoodSwappedWithAColourBombLetsTheFallingChipsLandBeforeTheCharacterTurnsItsColourIntoFood()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(7))
			{
				var errors = Errors();
				Assert.True(run.Play(3000, FillMeter, "+0 wait board", Second, "+0 wait board"));
				// A colour bomb beside the superfood, a chip of Brecky's colour above the bomb, which falls in as they mix.
				var food = Board.Active.GetSlots(allowChip: true).First(s => s.Chip.PowerId == (int)SuperfoodAttribute.ChipType.SuperFood);
				int x = food.X - 1;
				Board.Active.CreateChip(x, food.Y, ChipColor.Red, 8);
				Board.Active.CreateChip(x, food.Y - 1, Character.FavoriteColor, 0);
				Assert.True(run.Play(100, "+0 wait board", "+0 swipe " + food.X + " " + food.Y + " " + x + " " + food.Y));
				Assert.True(run.Until(() => Character.HasActiveMinigame, 300));
				Assert.True(run.Until(() => !Character.HasActiveMinigame, 1500));
				// The level goes on to its end; its win logs no error.
				Assert.True(run.Play(3000, "+0 wait YouWin"));
				Assert.Empty(errors);
			}
		}

		[Fact]
		public void DozersFireballsHitTheFrostingItsColumnFedUntilItGoes()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(8))
			{
				Assert.Equal(TBCharacter.ECharacter.Dozer, Character.CharacterID);
				var frosting = Board.Active[5, 2].Block;
				// The second swap's match is under the frosting: its chips fly up into it.
				Assert.True(run.Play(3000, FillMeter, "+0 wait board", Second, "+0 wait board"));
				Assert.Equal(1, frosting.Level);
				Assert.True(run.Play(100, EatSuperfood));
				Assert.True(run.Until(() => !frosting, 1500));
				Assert.True(run.Play(3000, "+0 wait YouWin"));
			}
		}

		[Fact]
		public void AMatchBesideTheCannonPrimesItAndItFiresJamAlongItsRowAsFranksCannonballLands()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(9))
			{
				Assert.Equal(TBCharacter.ECharacter.Frank, Character.CharacterID);
				// The superfood's row starts beside the cannon, which fires to its right.
				Assert.True(EatAndPlay(run));
				Assert.False(Character.IsActive());
				Assert.Null(Board.Active[0, 5].Block);
				Assert.Equal(0, Remaining("Cannon"));
				Assert.True(Enumerable.Range(1, 5).All(x => Board.Active[x, 5].Under && Board.Active[x, 5].Under.name == "Jam"));
			}
		}

		[Fact]
		public void EveryMatchHitsTheVaultWhichOpensOnItsLastAndFritzShocksChips()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(10))
			{
				Assert.Equal(TBCharacter.ECharacter.Fritz, Character.CharacterID);
				var vault = Board.Active[5, 5].Block;
				Assert.True(run.Play(3000, FillMeter, "+0 wait board", Second, "+0 wait board"));
				Assert.Equal(1, vault.Level);
				Assert.True(run.Play(100, EatSuperfood));
				Assert.True(run.Until(() => !vault, 1500));
				Assert.True(run.Until(() => Character.HasActiveMinigame, 1500));
				Assert.True(run.Play(3000, "+0 wait YouWin"));
			}
		}

		[Fact]
		public void ThreeCoffeeSacksMergeIntoABeanThatGrrregChompsFirst()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(11))
			{
				Assert.Equal(TBCharacter.ECharacter.Grrreg, Character.CharacterID);
				// The sacks' swap fills the meter in place of the second.
				Assert.True(run.Play(3000, FillMeter, "+0 wait board", "+0 swipe 6 3 7 3", "+0 wait board"));
				Assert.Equal(ChipColor.Brown, Board.Active[6, 3].Chip.Color);
				Assert.Equal(0, Board.Active.GetSlots(allowChip: true).Count(s => s.Chip.chipType == "CoffeeSack"));
				Assert.True(run.Play(100, EatSuperfood));
				Assert.True(run.Until(() => Character.HasActiveMinigame, 1500));
				Assert.True(run.Play(3000, "+0 wait YouWin"));
			}
		}

		[Fact]
		public void ASourDropInTheDropCellCountsAndRudyClearsTheWayForTheNext()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(12))
			{
				Assert.Equal(TBCharacter.ECharacter.Rudy, Character.CharacterID);
				var goal = Board.Active.Data.Targets[0];
				// Clearing the three below the lower drop lets it fall into the drop cell.
				Assert.True(run.Play(3000, FillMeter, "+0 wait board", Second, "+0 wait board", "+0 swipe 6 5 7 5", "+0 wait board"));
				Assert.True(run.Until(() => Board.Active.GetRemaining(goal) == 1, 300));
				Assert.True(run.Play(100, EatSuperfood));
				Assert.True(run.Until(() => Character.HasActiveMinigame, 1500));
				Assert.True(run.Play(3000, "+0 wait YouWin"));
				Assert.Equal(0, Board.Active.GetRemaining(goal));
			}
		}

		[Fact]
		public void ThreeJamBarrelsMatchedLeaveJamThatAMatchOverItClears()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(14))
			{
				Assert.True(run.Play(3000, "+0 swipe 2 1 3 1", "+0 wait board"));
				Assert.True(Enumerable.Range(0, 3).All(x => Board.Active[x, 1].Under));
				Assert.Equal(3, Remaining("Jam"));
				Assert.True(run.Play(3000, "+0 swipe 2 1 2 2", "+0 wait YouWin"));
				Assert.Equal(0, Remaining("Jam"));
			}
		}

		static int Count(int powerId)
		{
			return Board.Active.GetSlots(allowChip: true).Count(s => s.Chip.PowerId == powerId);
		}

		[Fact]
		public void EachBoostBoughtWithGoldOnTheBoostScreenIsEquippedAndTakesEffect()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(13, profile => profile.HardCurrencyAmount = 9))
			{
				Assert.True(run.Play(600, Tutorial));
				// Each boost's first package: one for 3 gold, bought from the shop its empty button opens.
				foreach (var boost in new[] { "DoubleSuperFood", "Megafood", "ShootingStar" })
					Assert.True(run.Play(600, "+0 wait LevelStartDescription/Go", "+30 click " + boost, "+0 wait BoostShopPopup/Close", "+5 click Package1/Buy"));
				Assert.Equal(0, ProfileAssistant.Instance.LocalProfile.HardCurrencyAmount);
				Assert.True(BoostsAssistant.Instance.Boosts.All(b => b.IsSelected));
				Assert.True(run.Play(600, "+0 wait LevelStartDescription/Go", "+30 click LevelStartDescription/Go", "+0 wait board"));
				Assert.True(BoostsAssistant.Instance.Boosts.All(b => b.IsEquipped));
				// The shooting star's intro turns a chip into a cherry; the meter's first fill zaps in two megafoods.
				Assert.True(run.Until(() => Count(10) == 1, 300));
				Assert.True(run.Play(3000, FillMeter, "+0 wait board", Second, "+0 wait board"));
				Assert.Equal(2, Count((int)SuperfoodAttribute.ChipType.NorvedexFood));
				Assert.Equal(0, BoostsAssistant.GetBoostAmount(Boost.DoubleSuperFood, TBCharacter.ECharacter.Brecky));
				Assert.Equal(0, BoostsAssistant.GetBoostAmount(Boost.ShootingStar, TBCharacter.ECharacter.Brecky));
			}
		}

		[Fact]
		public void UnderTheBoostScreenTheBoardTakesNoSwipeUntilGoHandsItOver()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(13))
			{
				Assert.True(run.Play(600, Tutorial));
				var session = MonoService<SessionAssistant>.Instance.CurrentSession;
				// The board lies under the boost screen: no finger reaches it, and it is not ready for one.
				Assert.False(run.Play(60, "+0 swipe 2 1 2 2", "+0 wait board"));
				Assert.Equal(20, session.MovesCount);
				Assert.True(run.Play(600, "+0 wait LevelStartDescription/Go", "+30 click LevelStartDescription/Go", "+0 wait board", "+0 swipe 2 1 2 2", "+0 wait board"));
				Assert.Equal(19, session.MovesCount);
			}
		}

		[Fact]
		public void ABoostWithTooLittleGoldSendsToTheStoreAndItsCloseBackToTheShop()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(13, profile => profile.HardCurrencyAmount = 2))
			{
				Assert.True(run.Play(600, Tutorial));
				Assert.True(run.Play(600, "+0 wait LevelStartDescription/Go", "+30 click Megafood", "+0 wait BoostShopPopup/Close", "+5 click Package1/Buy", "+0 wait Store/Close"));
				Assert.True(run.Play(600, "+0 wait Store/Close", "+5 click Store/Close", "+0 wait BoostShopPopup/Close"));
				Assert.Equal(2, ProfileAssistant.Instance.LocalProfile.HardCurrencyAmount);
				Assert.Equal(0, BoostsAssistant.GetBoostAmount(Boost.Megafood, TBCharacter.ECharacter.Brecky));
			}
		}

		[Fact]
		public void TheInLevelBoostersSpendTheirChargeAsTheyAreUsed()
		{
			if (Isolated.Elsewhere(this))
				return;
			// Bombs picked on the level's popup start with it; on the board the spoon crushes a chip but leaves a sour drop, the
			// hand swaps two chips that make no match.
			using (var run = ToLevel(12, profile => { profile["spoon"] = 1; profile["hand"] = 1; profile["bombs"] = 1; }, "+0 click Bombs"))
			{
				var profile = ProfileAssistant.Instance.LocalProfile;
				Assert.True(run.Until(() => profile["bombs"] == 0, 300));
				Assert.Empty(SUBoosterButton.bag);
				var goal = Board.Active.Data.Targets[0];
				// The hand's page left before a swap keeps its charge, and the board's swipes swap again (a matching one takes a move).
				Assert.True(run.Play(600, "+0 wait board", "+0 click Field/Hand", "+0 wait BoosterSwitch", "+5 click BoosterSwitch", "+0 wait PauseButton/Pause", Second, "+0 wait board"));
				Assert.Equal(new[] { 1, 19 }, new[] { profile["hand"], SessionAssistant.Instance.CurrentSession.MovesCount });
				// The spoon's page left before a pick costs nothing; after either booster the pause button is back.
				Assert.True(run.Play(600, "+0 wait board", "+0 click Field/Spoon", "+0 wait BoosterCut", "+5 click BoosterCut", "+0 wait PauseButton/Pause"));
				Assert.Equal(1, profile["spoon"]);
				var drop = Board.Active[6, 0].Chip;
				Assert.True(run.Play(600, "+0 wait board", "+0 click Field/Spoon", "+0 wait BoosterCut", "+5 press 6 0", "+30 wait BoosterCut"));
				Assert.Equal(1, profile["spoon"]);
				Assert.True(run.Play(600, "+0 press 7 0", "+0 wait Field/Spoon", "+0 wait board", "+0 wait PauseButton/Pause"));
				Assert.Equal(0, profile["spoon"]);
				Assert.Equal(drop, Board.Active[6, 0].Chip);
				Assert.Equal(2, Board.Active.GetRemaining(goal));
				var red = Board.Active[0, 0].Chip;
				Assert.True(run.Play(600, "+0 click Field/Hand", "+0 wait BoosterSwitch", "+5 swipe 0 0 1 0", "+0 wait Field/Hand", "+0 wait board", "+0 wait PauseButton/Pause"));
				Assert.Equal(0, profile["hand"]);
				Assert.Equal(red, Board.Active[1, 0].Chip);
			}
		}

		[Fact]
		public void StartUpBoostersGoWithALevelQuitBeforeTheyEnd()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(12, profile => { profile["bombs"] = 1; profile["ladybird"] = 1; profile["rainbow"] = 1; }, "+0 click Bombs", "+0 click Ladybird", "+0 click Rainbow"))
			{
				Assert.True(run.Play(300, "+0 wait PauseButton/Pause", "+0 click PauseButton/Pause", "+0 click Pause/Quit", "+0 wait Map3D"));
				// The next level starts and plays its board with no booster of the last one left running.
				RegionsAssistant.Instance.Regions[0].Levels[11].OpenLevelDialog(false);
				Assert.True(run.Play(3000, "+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Play", "+0 wait board", Second, "+0 wait board"));
				Assert.Equal(19, SessionAssistant.Instance.CurrentSession.MovesCount);
			}
		}

		static TutorialPopup Popup()
		{
			return Object.FindObjectsOfType<TutorialPopup>().FirstOrDefault(p => p.gameObject.activeInHierarchy);
		}

		[Fact]
		public void TheFirstLevelsTutorialShowsAMatchingSwapLetsOnlyItThroughAndEndsWithItOrAQuit()
		{
			if (Isolated.Elsewhere(this))
				return;
			// Seed 2: the hand's swap matches on any seed's board. A quit during the tutorial takes its popup; played again, one shows.
			using (var run = new GameRun(seed: 2))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 wait board"));
				Assert.NotNull(Popup());
				Assert.True(run.Play(300, "+0 click PauseButton/Pause", "+0 click Pause/Quit", "+0 wait Map3D"));
				Assert.Null(Popup());
				Assert.True(run.Until(() => !MapAssistant.Camera.DisableAllInput, 600));
				Assert.True(run.Play(600, "+0 tap Marker_1/1", "+0 wait LevelSelectedPopup/Play", "+0 click LevelSelectedPopup/Play", "+0 wait board"));
				Assert.True(CutSceneManager.isPlaying);
				Assert.Equal("Swap these two to line up three of a kind", Assert.Single(Object.FindObjectsOfType<TutorialPopup>()).textUI.text);
				var board = Board.Active;
				var chip = board[0, 0].Chip;
				Assert.True(run.Play(300, "+0 swipe 0 0 0 1", "+30 wait board"));
				Assert.Equal(chip, board[0, 0].Chip);
				Assert.Equal(10, MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount);
				Assert.True(run.Play(600, "+0 swipe 5 0 5 1", "+5 wait board"));
				Assert.Equal(9, MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount);
				Assert.False(CutSceneManager.isPlaying);
				Assert.Equal(0, CutSceneManager.TutorialActive);
				Assert.Null(Popup());
			}
		}

		[Fact]
		public void TheBoostScreensTutorialDarkensItUntilItsPopupIsDismissed()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToLevel(13))
			{
				Assert.True(run.Play(600, "+0 wait Next"));
				Assert.True(CutSceneManager.isPlaying);
				Assert.True(Darkener.m.IsActive);
				Assert.True(Popup().breckyVisible.activeSelf);
				// A boost under the darkener takes no click: the shop stays shut.
				Assert.True(run.Play(60, "+0 click Megafood", "+5 wait Next"));
				Assert.False(UIAssistant.Instance.isScreenActive(nameof(BoostShopPopup)));
				Assert.True(run.Play(60, "+0 click Next", "+5 wait LevelStartDescription/Go"));
				Assert.Null(Popup());
				Assert.False(CutSceneManager.isPlaying);
				Assert.False(Darkener.m.IsActive);
			}
		}

		static int Remaining(string name)
		{
			return Board.Active.GetRemaining(Board.Active.Data.Targets.First(t => t.BlockName == name));
		}
	}
}
