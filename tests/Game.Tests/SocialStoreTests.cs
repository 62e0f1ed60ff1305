using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// Facebook, friends and gold gifts, the leaderboard, the store, rewards, ads and the trailer, notifications, lives and
	/// Meet the Buds, through the game as the start joins it.
	/// </summary>
	public class SocialStoreTests
	{
		static PlayerProfile Profile { get { return ProfileAssistant.Instance.LocalProfile; } }

		[Fact]
		public void TheRewardPopupGrantsOnCloseAndThenCallsBack()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				bool closed = false;
				RewardAssistant.Instance.ShowRewardScreen(new List<RewardData> { new RewardData { Type = RewardType.HardCurrency, Amount = 30 } },
					RewardAssistant.RewardMoment.RewardOnButtonClick, () => closed = true);
				Assert.True(run.Play(100, "+0 wait GenericRewardPopup/Close"));
				Assert.Equal(0, Profile.HardCurrencyAmount);
				Assert.Equal("30", GameObject.Find("HardCurrency/Amount").GetComponent<TMPro.TMP_Text>().text);
				Assert.True(run.Play(100, "+0 click GenericRewardPopup/Close", "+1 wait TitleScreen/Play"));
				Assert.Equal(30, Profile.HardCurrencyAmount);
				Assert.True(closed);
			}
		}
	}
}
