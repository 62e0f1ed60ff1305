using System.Linq;
using Boosts;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// Blockers and unders placed in level 1's board data before it starts (seed 1: the same board each run), and a boost
	/// armed for the level.
	/// </summary>
	public class PiecesTests
	{
		/// <summary>
		/// Level 1 with a block of level 2 at (2,3), ice over (4,2) and jam under (2,2), each a goal of the board:
		///  G  G  Y  R  B  G
		///  B  G  Y  R  B  R
		///  Y  B  R  Y  R  G    swapping (3,1) and (3,2) matches the Rs of this row: over the jam, under the ice,
		///  B  G  #  B  G  Y    next to the block
		///  G  R  R  Y  B  G
		///  Y  B  G  Y  R  B
		/// </summary>
		static GameRun WithPieces()
		{
			var run = new GameRun();
			Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
			var board = Level.Selected.Boards[0];
			board.ScenarioData = null;
			board[2, 3].BlockData = new BoardData.BlockData { Id = "Block", Level = 2 };
			board[4, 2].BlockData = new BoardData.BlockData { Id = "Ice", Level = 1 };
			board[2, 2].UnderData = new BoardData.UnderData { Id = "Jam", Level = 1 };
			foreach (var name in new[] { "Block", "Ice", "Jam" })
				board.Targets.Add(new TargetData { BlockName = name, Count = 1 });
			Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait board", "+0 swipe 3 1 3 2", "+5 wait board"));
			return run;
		}

		static int Remaining(string name)
		{
			return Board.Active.GetRemaining(Board.Active.Data.Targets.First(t => t.BlockName == name));
		}

		[Fact]
		public void AMatchNextToABlockTakesALevelAndItsLastLevelFreesTheSlot()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = WithPieces())
			{
				var block = Board.Active[2, 3].Block;
				Assert.Equal(1, block.Level);
				Assert.Equal(1, Remaining("Block"));
				// Y at (0,2) to (1,2): the Ys of row 2 match next to the block again.
				Assert.True(run.Play(300, "+0 swipe 0 2 1 2"));
				Assert.True(run.Until(() => !block, 300));
				Assert.Null(Board.Active[2, 3].Block);
				Assert.Equal(0, Remaining("Block"));
				Assert.True(run.Until(() => Board.Active[2, 3].Chip, 300));
			}
		}

		[Fact]
		public void MatchingAChipUnderIceBreaksTheIceAndKeepsTheChip()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = WithPieces())
			{
				Assert.Null(Board.Active[4, 2].Block);
				Assert.Equal(ChipColor.Red, Board.Active[4, 2].Chip.Color);
				Assert.Equal(0, Remaining("Ice"));
			}
		}

		[Fact]
		public void CrushingAChipOverJamClearsTheJamAndCountsItsGoal()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = WithPieces())
			{
				Assert.Null(Board.Active[2, 2].Under);
				Assert.Null(Board.Active.Data[2, 2].UnderData);
				Assert.Equal(0, Remaining("Jam"));
			}
		}

		[Fact]
		public void ABoostBoughtForTheLevelIsArmedAtItsStartAndSpentWhenTheMeterUsesIt()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				// The core prefab's boost, unlocked once its level was played (as a saved profile holds it); one bought as the boost shop buys it.
				var boost = BoostsAssistant.Instance.GetBaseBoost(Boost.DoubleSuperFood);
				ProfileAssistant.Instance.LocalProfile.LevelProgression[boost.UnlockLevel].PlayCount = 1;
				BoostsAssistant.AdjustBoostVaultAmount(Boost.DoubleSuperFood, TBCharacter.ECharacter.None, 1);
				boost.BuyBoost();
				Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait LevelStartDescription/Go", "+30 click LevelStartDescription/Go", "+0 wait board"));
				Assert.True(boost.IsEquipped);
				// The superfood meter asks how many superfoods one fill zaps: the boost doubles it once and is spent.
				Assert.Equal(2, SuperfoodCreator.OverrideGetSuperfoodChainedActivation());
				Assert.Equal(0, BoostsAssistant.GetBoostAmount(Boost.DoubleSuperFood, TBCharacter.ECharacter.None));
				Assert.False(boost.IsSelected);
				Assert.Null(SuperfoodCreator.OverrideGetSuperfoodChainedActivation);
			}
		}
	}
}
