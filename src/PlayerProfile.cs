/*
 * Holds one player's saved state: counters, inventory with lives, per-level progress for the main
 * path and for event and challenge paths, rewards and challenge data. Progress lives in
 * LevelCountsCollection objects whose indexer creates a LevelCounts on first access, so reads also
 * add entries. The first profile constructed builds a shared JsonSerializer whose resolver drops
 * public properties and members marked NoSave for the server. SyncCompare merges another copy by
 * keeping larger counts, and PostLoad applies pending coins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MiniJSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

[Serializable]
public class PlayerProfile
{
	/// <summary>
	/// This represents the version of data that this client defines.  The server may store an older
	/// version of the client, and as such will upgrade or process the data in some way.
	/// </summary>
	[NonSerialized] public const float DataVersion = 0.4f;

    /// <summary>
    /// Key under which SerializePublicVaultData stores the score map.
    /// </summary>
    public const string PublicVaultScoresKey = "scores";

	/// <summary>
	/// Both are set by the first constructor call and shared by every profile, so IsNoSave needs a
	/// profile to have been built first.
	/// </summary>
	[NonSerialized] private static ServerSaveContractResolver _contractResolver;
	[NonSerialized] public static JsonSerializer ServerSaveSerializer;

	public bool IsChallengeEnabled;
	public bool MeetTheBudsEnabled;

	// The battle mode the player has selected.
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public LevelPathType SelectedLevelType;

	public PlayerProfile.LevelEndCondition RecentLevelCompleted;

	public int NumberGamesPlayed;

	public int NumberSessionsPlayed;
	
	public int NumberDaysPlayedOn;

	public float TotalPaidByUser;

	public string VaultKey = string.Empty;
	public string name = string.Empty;

	/// <summary>
	/// The max level unlocked in the story mode.
	/// DO NOT SET!
	/// </summary>
	public int MaxLevel = 1;

	// The level number being played.
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public int SelectedLevel = -1;
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public int LastBoardPlayed = -1;
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public int LastLevelPlayed = -1;
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public int LastLevelVersionPlayed = -1;
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public int SelectedRegion = 1;

	public DateTime LastSessionStart = DateTime.MinValue;
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public DateTime ApproximateLastSessionActivity = DateTime.MinValue;
	/// <summary>
	/// Only ever moves earlier; see the FirstSessionTimeStamp setter.
	/// </summary>
	private DateTime _firstSessionTimeStamp = DateTime.MinValue;
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	private int _hardCurrencyAmount;
	public bool WatchedObviliaOpeningVideo;
	public Dictionary<string, Boosts.BoostInventoryItem> BoostsInventory = new Dictionary<string, Boosts.BoostInventoryItem>();
	/// <summary>
	/// Added into HardCurrencyAmount and reset to 0 by PostLoad.
	/// </summary>
	public int PendingCoins;
	public List<CharacterIntoScreenController.IntroName> ViewedCharacterIntros = new List<CharacterIntoScreenController.IntroName>();

	//remove all coin usage by replacing the old values while we determine the new system
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public int HardCurrencyAmount
	{
		get { return _hardCurrencyAmount; }
		set { _hardCurrencyAmount = value; }
	} //was "coins"
	
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public DateTime next_life_time = default(DateTime);
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public DateTime daily_raward = default(DateTime);
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	// A new player starts with full lives (ProjectParameters.lifes_limit, 5); a saved profile replaces the count.
	public Dictionary<string, int> inventory = new Dictionary<string, int> { { PlayerProfileKeys.LivesKey, 5 } };


	public List<string> ABTestExperimentList = new List<string> ();

	public Dictionary<int, ChallengeStateVariables> Challenges = new Dictionary<int, ChallengeStateVariables>();

	/// <summary>
	/// Setting goes through the indexer, so a real change broadcasts OnIndexedValueChanged with the
	/// lives key.
	/// </summary>
	[JsonIgnore] public int LivesCount { get { return this[PlayerProfileKeys.LivesKey]; } set { this[PlayerProfileKeys.LivesKey] = value; } }
	/// <summary>Lives are not spent until this time (UTC).</summary>
	public DateTime UnlimitedLivesEndTime = DateTime.MinValue;

	/// <summary>Adds minutes of unlimited lives, after any that are still running.</summary>
	public void AddUnlimitedLivesTime(int minutes)
	{
		// Uses the same IndependentClock source that HasUnlimitedLives compares against.
		var now = EVDEFEN.IndependentClock.Instance.ReliableUtcNow();
		// Extends from the later of the current end and now: with 10 minutes left, adding 30 ends
		// 40 minutes from now; after expiry, adding 30 ends 30 minutes from now.
		UnlimitedLivesEndTime = (UnlimitedLivesEndTime > now ? UnlimitedLivesEndTime : now).AddMinutes(minutes);
	}
	/// <summary>True until UnlimitedLivesEndTime: no life is spent on a level start.</summary>
	[JsonIgnore] public bool HasUnlimitedLives { get { return UnlimitedLivesEndTime > EVDEFEN.IndependentClock.Instance.ReliableUtcNow(); } }

	/// <summary>Rewards shown but not yet granted, replayed at the next start (by key).</summary>
	public Dictionary<string, List<RewardData>> SceduledRewards = new Dictionary<string, List<RewardData>>();
	public Dictionary<string, EventRewardClaimedEvent.EventRewardAnalyticsData> SceduledRewardsAnalyticEvent = new Dictionary<string, EventRewardClaimedEvent.EventRewardAnalyticsData>();

	/// <summary>Per event id, the state of each of its rewards (chest id or config key to state).</summary>
	public Dictionary<string, Dictionary<string, int>> EventsRewardsInt = new Dictionary<string, Dictionary<string, int>>();
	/// <summary>
	/// Same shape as EventsRewardsInt but excluded from the server serializer.
	/// </summary>
	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public Dictionary<string, Dictionary<string, int>> LocalEventsRewardsInt = new Dictionary<string, Dictionary<string, int>>();
	public Dictionary<string, Dictionary<string, int>> ChallengeEventRewards = new Dictionary<string, Dictionary<string, int>>();
	public Dictionary<string, ChallengeEventProgressData> ChallengeEventProgress = new Dictionary<string, ChallengeEventProgressData>();

	/// <summary>Level progress on each event's path (pathType 1) and each challenge's path (pathType 2), by event id.</summary>
	public Dictionary<string, LevelCountsCollection> EventsProgression = new Dictionary<string, LevelCountsCollection>();
	public Dictionary<string, LevelCountsCollection> ChallengesProgression = new Dictionary<string, LevelCountsCollection>();
	/// <summary>Per event id, the chests passed on its path (map levels = path levels + chests).</summary>
	public Dictionary<string, int> ChestsProgression = new Dictionary<string, int>();

	[NoSave(NoSaveAttribute.ELocation.SERVER)]
	public string ActiveEventId = string.Empty;
	/// <summary>
	/// Null means the main path; the getter below falls back to LevelProgression.
	/// </summary>
	private LevelCountsCollection activeProgressionPath;
	/// <summary>The path now played: the main one unless an event map set its own.</summary>
	[JsonIgnore] public LevelCountsCollection ActiveProgressionPath { get { return activeProgressionPath ?? LevelProgression; } set { activeProgressionPath = value; } }
	/// <summary>
	/// Both use ActiveEventId, reading the event path and the challenge path respectively, and
	/// create the path if it is absent.
	/// </summary>
	[JsonIgnore] public LevelCountsCollection ActiveEventProgression { get { return EventProgression(ActiveEventId, 1); } }
	[JsonIgnore] public LevelCountsCollection ActiveChallengeProgression { get { return ChallengeProgression(ActiveEventId, 2); } }

	/// <summary>
	/// pathType 2 selects ChallengesProgression; any other value, not just 1, selects
	/// EventsProgression.
	/// </summary>
	public LevelCountsCollection EventProgression(string eventId, int pathType)
	{
		return Progression(pathType == 2 ? ChallengesProgression : EventsProgression, eventId);
	}

	public LevelCountsCollection ChallengeProgression(string eventId, int pathType)
	{
		// Identical to EventProgression; the pathType argument, not the method name, picks the
		// dictionary.
		return EventProgression(eventId, pathType);
	}

	static LevelCountsCollection Progression(Dictionary<string, LevelCountsCollection> paths, string eventId)
	{
		// A null id is stored under the empty key.
		eventId = eventId ?? string.Empty;
		LevelCountsCollection path;
		// Missing paths are created and stored, so a lookup always returns a non-null collection.
		if (!paths.TryGetValue(eventId, out path))
			paths[eventId] = path = new LevelCountsCollection();
		int id;
		// Re-set on every lookup: "12" gives 12, while an empty or non-numeric id gives -1.
		path.PathEventId = int.TryParse(eventId, out id) ? id : -1;
		return path;
	}

	public int GetChestsProgressionForEvent(string eventId)
	{
		int chests;
		// A missing or null id returns 0 without adding an entry.
		return ChestsProgression.TryGetValue(eventId ?? string.Empty, out chests) ? chests : 0;
	}

	public void SetChestsProgressionForEvent(string eventId, int chests)
	{
		ChestsProgression[eventId ?? string.Empty] = chests;
	}

	/// <summary>Stars earned on the path's levels from..to (both included).</summary>
	public static int StarsCollectedOnProgressionRegion(LevelCountsCollection progression, int from, int to)
	{
		// Only levels already in Data count: stars 3, 2, 0 on levels 1 to 3, with from 2 and to 3,
		// give 2.
		return progression == null ? 0 : progression.Data.Where(l => l.Key >= from && l.Key <= to).Sum(l => l.Value.Stars);
	}

	[Serializable]
	public class ChallengeEventProgressData
	{
		public int TargetCollected;
		public int TargetCollectedVisual;
	}

	public DateTime FirstSessionTimeStamp
	{
		get
		{
			return _firstSessionTimeStamp;
		}
		set
		{
			// MinValue is ignored; a value is kept only when none is set yet or when it is
			// earlier, so the stamp never moves later.
			if (value > DateTime.MinValue)
			{
				if (value < _firstSessionTimeStamp || _firstSessionTimeStamp.Equals(DateTime.MinValue))
				{
					_firstSessionTimeStamp = value;
				}
			}
		}
	}

	public bool IsCharacterIntroViewed(CharacterIntoScreenController.IntroName introToCheck)
	{
		// Repairs a null list so MarkCharacterIntroViewed can add to it after this check.
		if (ViewedCharacterIntros == null)
		{
			ViewedCharacterIntros = new List<CharacterIntoScreenController.IntroName>();
		}

		return ViewedCharacterIntros.Contains(introToCheck);
	}

	public void MarkCharacterIntroViewed(CharacterIntoScreenController.IntroName introToCheck)
	{
		// Already viewed intros are not added twice.
		if (!IsCharacterIntroViewed(introToCheck))
		{
			ViewedCharacterIntros.Add(introToCheck);
		}
	}

	/// <summary>
	/// Legacy progress stores, still serialized through JsonProperty, are read only to build
	/// levelProgression when it is missing.
	/// </summary>
	[JsonProperty]
	[Obsolete("Look at LevelPlayWinCounts instead of score")]
	private Dictionary<int, int> score = new Dictionary<int, int>();

	[Obsolete("Look at LevelPlayWinCounts instead of GamesPlayedOnLevelVariant")]
	[JsonProperty]
	private Dictionary<int, Dictionary<int, int>> GamesPlayedOnLevelVariant = new Dictionary<int, Dictionary<int, int>>();
	[Obsolete("Look at LevelPlayWinCounts instead of GamesPlayedOnVariantOnBoard")]
	[JsonProperty]
	private Dictionary<int, Dictionary<int, Dictionary<int, int>>> GamesPlayedOnVariantOnBoard = new Dictionary<int, Dictionary<int, Dictionary<int, int>>>();
	[Obsolete("Look at LevelPlayWinCounts instead of BoardsBeatenByVariant")]
	[JsonProperty]
	private Dictionary<int, Dictionary<int, List<int>>> BoardsBeatenByVariant = new Dictionary<int, Dictionary<int, List<int>>>();
	[Obsolete("Look at LevelPlayWinCounts instead of LevelsBeatenByVariant")]
	[JsonProperty]
	private Dictionary<int, List<int>> LevelsBeatenByVariant = new Dictionary<int, List<int>>();

	/// <summary>
	/// Private but serialized; when it is null after loading, the first access to LevelProgression
	/// rebuilds it from the legacy fields.
	/// </summary>
	[JsonProperty]
	private LevelCountsCollection levelProgression;
	public LevelCountsCollection LevelProgression
	{
		get
		{
			// Every access runs the lazy migration, so callers never see null.
			InitializeLevelProgression();
			return levelProgression;
		}
	}

	private void InitializeLevelProgression()
	{
		if (levelProgression == null)
		{
			// Migration per level: score is copied, play counts of all variants are summed, board
			// plays are summed across variants, each listed beaten board gets one win, and win
			// count is the length of the level's list.
			levelProgression = new LevelCountsCollection();
			#pragma warning disable 618
			foreach (var pair in score)
#pragma warning restore 618
			{
				levelProgression[pair.Key].Score = pair.Value;
			}
			#pragma warning disable 618
			if (GamesPlayedOnLevelVariant != null && GamesPlayedOnLevelVariant.Count > 0)
			{
				foreach (var levelPair in GamesPlayedOnLevelVariant)
				{
					// Example: variants {0:2, 1:3} for level 4 add 5 to its PlayCount.
					levelProgression[levelPair.Key].PlayCount += levelPair.Value.Sum(variant => variant.Value);
				}
			}
			
			#pragma warning restore 618
			#pragma warning disable 618
			if (GamesPlayedOnVariantOnBoard != null && GamesPlayedOnVariantOnBoard.Count > 0)
#pragma warning restore 618
			{
				foreach (var levelPair in GamesPlayedOnVariantOnBoard)
				{
					// Plays of the same board in different variants are added into one per-board
					// total.
					var boardPlay = levelProgression[levelPair.Key].BoardsPlayCount;
					foreach (var variantPair in levelPair.Value)
					{
						foreach (var boardPair in variantPair.Value)
						{
							if (!boardPlay.ContainsKey(boardPair.Key))
							{
								boardPlay.Add(boardPair.Key, boardPair.Value);
							}
							else
							{
								boardPlay[boardPair.Key] += boardPair.Value;
							}
						}
					}
				}
			}

			#pragma warning restore 618
			#pragma warning disable 618
			if (BoardsBeatenByVariant != null && BoardsBeatenByVariant.Count > 0)
#pragma warning restore 618
			{
				foreach (var levelPair in BoardsBeatenByVariant)
				{
					var boardWin = levelProgression[levelPair.Key].BoardsWinCount;
					foreach (var variantPair in levelPair.Value)
					{
						foreach (var boardID in variantPair.Value)
						{
							boardWin[boardID] = 1; // NOTE old data was just a list of boards that have been beaten with no count
						}
					}
				}
			}

			#pragma warning restore 618
			#pragma warning disable 618
			if (LevelsBeatenByVariant != null && LevelsBeatenByVariant.Count > 0)
#pragma warning restore 618
			{
				foreach (var pair in LevelsBeatenByVariant)
				{
					levelProgression[pair.Key].WinCount = pair.Value.Count; // NOTE old data was just a list of levels that have been beaten with no count
					// Stars is capped at 3: a level listed 5 times gets WinCount 5 and Stars 3.
					levelProgression[pair.Key].Stars = Mathf.Min(levelProgression[pair.Key].WinCount, 3);
				}
			}
		}
	}

	public bool GetIfLevelPreviouslyBeaten(int levelID)
	{
		// The indexer adds an empty entry for an unknown level, so this returns false and also
		// grows Data.
		return LevelProgression[levelID].HasBeatenLevel();
	}

	/// <summary>
	/// Records a win on the path now played (an event map's own path, else the main one) and tells the
	/// listeners of the level counts: a level won for the first time, stars gained, any win.
	/// </summary>
	public void SetLevelBeaten(int levelID, int score, int stars)
	{
		// Uses the active path, whereas GetIfLevelPreviouslyBeaten, GetScore and the board methods
		// read the main LevelProgression.
		var counts = ActiveProgressionPath[levelID];
		// The earlier values are kept to decide which broadcasts go out after the update.
		int lastScore = counts.Score, lastStars = counts.Stars;
		bool isNew = !counts.HasBeatenLevel();
		counts.WinCount++;
		// Score and Stars only ever rise, while WinCount rises on every call.
		counts.Score = Mathf.Max(lastScore, score);
		counts.Stars = Mathf.Max(counts.Stars, stars);
		// Only a strictly greater score counts: a last score of 100 and a new score of 100 give
		// false.
		SessionAssistant.WasLastSessionHightScore = lastScore < score;
		if (isNew)
			SharedCore.Messenger.Broadcast("PlayerProfile.LevelCounts.OnNewLevelComplete");
		// Example: stars raised from 1 to 3 broadcast OnNewStarGained with 2.
		if (counts.Stars > lastStars)
			SharedCore.Messenger.Broadcast("PlayerProfile.LevelCounts.OnNewStarGained", counts.Stars - lastStars);
		// Sent on every win, after the first-win and star messages.
		SharedCore.Messenger.Broadcast("PlayerProfile.LevelCounts.OnLevelComplete");
	}

	public bool GetIfBoardPreviouslyBeaten(int levelID, int boardID)
	{
		return LevelProgression[levelID].HasBeatenBoard(boardID);
	}

	public void SetBoardBeaten(int levelID, int boardID)
	{
		// The first win on a board stores 1, and later wins add one.
		if (!LevelProgression[levelID].BoardsWinCount.ContainsKey(boardID))
		{
			LevelProgression[levelID].BoardsWinCount.Add(boardID, 1);
		}
		else
		{
			LevelProgression[levelID].BoardsWinCount[boardID]++;
		}
	}

	//this method defines the serialization syntax we will use
	public override string ToString()
	{
		// Text of a few fields; Score count forces the migration and counts level entries,
		// including those added by reads.
		string result = string.Empty;

		result += "Name: " + name + ", ";
		result += "Facebook ID: " + facebookID + ", ";
		result += "Current level: " + MaxLevel + ", ";
		result += "Score count: " + LevelProgression.Data.Count + ", ";

		result += "Next life time: " + next_life_time.ToShortDateString() + ", ";
		result += "Daily reward: " + daily_raward.ToShortDateString();

		return result;
	}

	public int GetScore(int level_number)
	{
		return LevelProgression[level_number].Score;
	}

	public int GetGamesPlayedOnBoard(int levelID, int boardID)
	{
		int playCount = 0;
		// TryGetValue leaves 0 for unknown boards, but the level entry is still created by the
		// indexer.
		LevelProgression[levelID].BoardsPlayCount.TryGetValue(boardID, out playCount);
		return playCount;
	}

	public void IncrementGamesPlayedOnBoard(int levelID, int boardID)
	{
		if (!LevelProgression[levelID].BoardsPlayCount.ContainsKey(boardID))
		{
			LevelProgression[levelID].BoardsPlayCount.Add(boardID, 1);
		}
		else
		{
			LevelProgression[levelID].BoardsPlayCount[boardID]++;
		}
	}

	public void IncrementGamesPlayedOnLevel(int levelID)
	{
		LevelProgression[levelID].PlayCount++;
	}

	public int GetGamesPlayedOnLevel(int levelID)
	{
		return LevelProgression[levelID].PlayCount;
	}

	/// <summary>
	/// Only MaxLevel and inventory are checked. Progression, challenges and other fields don't make
	/// a profile non-empty, nor do lives, which every new player starts with.
	/// </summary>
	public bool IsEmpty()
	{
		if (MaxLevel > 1)
			return false;

		foreach (var i in inventory)
		{
			if (i.Key != PlayerProfileKeys.LivesKey && i.Value > 0)
				return false;
		}

		return true;
	}

	public int this [string index]
	{
		get
		{
			// Unknown keys read as 0 and are not added.
			if (inventory.ContainsKey (index))
				return inventory [index];
			else
				return 0;
		}
		set
		{
			// Unknown keys are added as 0 first, so setting 0 on a new key stores it without a
			// broadcast.
			if (!inventory.ContainsKey (index))
				inventory.Add (index, 0);

			var valueChanged = value != inventory [index];

			inventory [index] = value;

			if (valueChanged)
				SharedCore.Messenger.Broadcast (PlayerProfileEvents.OnIndexedValueChanged, index);
		}
	}

	public bool SyncCompare(PlayerProfile other)
	{
		// Merges are serialized through an instance mutex, which must be released on the thread
		// that took it.
		syncCompareMutex.WaitOne();

		// Despite its name, this flag is true when MaxLevel or Challenges changed; progression,
		// counter and gold gift changes do not set it.
		bool equivelant = false;

		//current level
		if (MaxLevel < other.MaxLevel)
		{
			MaxLevel = other.MaxLevel;
			equivelant = true;
		}

		if (MaxLevel > 1)
		{
			// Set whenever the merged MaxLevel is above 1, whether or not it changed here.
			PlayerPrefs.SetInt("FirstTimeLevelOneFlag", 1);
		}

		foreach (var ch in other.Challenges)
		{
			//no longer neccesary to consider time stamps since we are overwriting colliding data by replacement
			if (!Challenges.ContainsKey(ch.Key) || ch.Value.IsFinished)
			{
				Challenges[ch.Key] = ch.Value;
				equivelant = true;
			}
		}

		// Play Events
		LevelProgression.MergeGreaterValuesFrom(other.LevelProgression);
		// Like the level progression merged just above, each counter keeps the larger of the two
		// values, and levels only in other are added.
		NumberDaysPlayedOn = Mathf.Max(NumberDaysPlayedOn, other.NumberDaysPlayedOn);
		NumberGamesPlayed = Mathf.Max(NumberGamesPlayed, other.NumberGamesPlayed);
		NumberSessionsPlayed = Mathf.Max(NumberSessionsPlayed, other.NumberSessionsPlayed);

		// Union keeps one copy of each experiment name, with this profile's entries first.
		ABTestExperimentList = ABTestExperimentList.Union(other.ABTestExperimentList).ToList();

		//gold gift
		GoldGiftState.ClaimLimitResetTime = other.GoldGiftState.ClaimLimitResetTime;
		// Gold gift state, including the reset time set just above, is copied from other outright
		// without comparison.
		GoldGiftState.ClaimedGold = other.GoldGiftState.ClaimedGold;

		syncCompareMutex.ReleaseMutex();

		return equivelant;
	}

	private Mutex syncCompareMutex = new Mutex();

    public JObject SerializePublicVaultData()
	{
		JObject jsonData = new JObject();

		// Scores come from the main path and are stored as a single MiniJSON string inside the
		// JObject, not as a nested object.
		Dictionary<int, int> scores = LevelProgression.Data.ToDictionary (l => l.Key,  l => l.Value.Score);
        jsonData[PublicVaultScoresKey] = Json.Serialize(scores);

		return jsonData;
	}

	public void DeserializePublicVaultData(JToken publicData)
	{}

	public void PostLoad()
	{
		// Adding and then zeroing means a second call adds nothing.
		HardCurrencyAmount += PendingCoins;
		PendingCoins = 0;
	}

	[Serializable]
	public class LevelCounts
	{
		public int PlayCount; // Number of times played
		public int WinCount; // Number of times level was beat
		public int Stars; // Max possible amount of stars
		public int Score; // Max score
		public Dictionary<int, int> BoardsWinCount = new Dictionary<int, int>(); // Amount of boards that were beaten
		public Dictionary<int, int> BoardsPlayCount = new Dictionary<int, int>(); // Total amount of the boards played

		public LevelCounts()
		{
		}

		public bool HasBeatenLevel()
		{
			return WinCount > 0;
		}

		public bool HasBeatenBoard(int boardId)
		{
			int boardCount = 0;
			BoardsWinCount.TryGetValue(boardId, out boardCount);
			// Unknown boards count as not beaten.
			return boardCount > 0;
		}

		public void MergeGreaterValuesFrom(PlayerProfile.LevelCounts other)
		{
			// Each field is merged on its own, so the result can mix sources, such as PlayCount
			// from one copy and Score from the other.
			PlayCount = Mathf.Max(PlayCount, other.PlayCount);
			WinCount = Mathf.Max(WinCount, other.WinCount);
			Stars = Mathf.Max(Stars, other.Stars);
			Score = Mathf.Max(Score, other.Score);
			foreach (var pair in other.BoardsWinCount)
			{
				int wins = 0;
				BoardsWinCount.TryGetValue(pair.Key, out wins);
				BoardsWinCount[pair.Key] = Mathf.Max(wins, pair.Value);
			}
			foreach (var pair in other.BoardsPlayCount)
			{
				int wins = 0;
				BoardsPlayCount.TryGetValue(pair.Key, out wins);
				BoardsPlayCount[pair.Key] = Mathf.Max(wins, pair.Value);
			}
		}
	}

	[Serializable]
	public class LevelCountsCollection
	{
		public Dictionary<int, LevelCounts> Data = new Dictionary<int, LevelCounts>();
		/// <summary>The event the path belongs to (-1 for none or the main path).</summary>
		public int PathEventId = -1;

		public int MaxCompletedLevel()
		{
			// Highest beaten level id, or 0 when none is beaten: beaten {1, 2, 5} gives 5, and
			// NextLevel gives 6.
			return Data.Where(l => l.Value.HasBeatenLevel()).Select(l => l.Key).DefaultIfEmpty(0).Max();
		}

		public int NextLevel()
		{
			return MaxCompletedLevel() + 1;
		}

		public LevelCountsCollection()
		{
		}

		public LevelCounts this[int levelID]
		{
			get
			{
				// Reads create and store an empty LevelCounts for a new id, so even lookups change
				// Data.
				LevelCounts counts = null;
				if (Data.TryGetValue(levelID, out counts))
				{
					return counts;
				}
				counts = new LevelCounts();
				Data.Add(levelID, counts);
				return counts;
			}
		}

		public void MergeGreaterValuesFrom(PlayerProfile.LevelCountsCollection other)
		{
			foreach (var pair in other.Data)
			{
				this[pair.Key].MergeGreaterValuesFrom(pair.Value);
			}
		}
	}

	public enum LevelEndCondition
	{
		Win,
		Loose,
		Quit,
		None
	}

	public static class PlayerProfileKeys
	{
		public const string LivesKey = "life";
	}

	public static class PlayerProfileEvents
	{
		public const string OnIndexedValueChanged = "OnIndexedValueChanged";
	}

	private void AddNoSaveMembers(Type t, ref HashSet<string> noSaveMembers)
	{
		// All public properties are no save by default
		var propNames = t.GetProperties().Select(p => p.Name);
		// Every public property name is excluded, marked or not, so properties such as LivesCount
		// never reach the server.
		noSaveMembers.UnionWith(propNames);
		// Names go into one flat set, so a nested type's member names also exclude same-named
		// members of every type this serializer writes.
		foreach (var member in t.GetMembers())
		{
			var attribute = Attribute.GetCustomAttribute(member, typeof (NoSaveAttribute)) as NoSaveAttribute;
			if (attribute != null)
			{
				// LOCAL markers are ignored here.
				if (attribute.Location == NoSaveAttribute.ELocation.SERVER)
				{
					noSaveMembers.Add(member.Name);
				}
				else if (attribute.Location == NoSaveAttribute.ELocation.NESTED)
				{
					// Recurses into the member's field or property type, whose public properties
					// and SERVER members are then excluded too.
					AddNoSaveMembers(member.GetPropertyOrFieldType(), ref noSaveMembers);
				}
			}
		}
	}

	public PlayerProfile()
	{
		// Only the first profile built does the reflection, using its runtime type; later
		// instances reuse the static serializer.
		if (ServerSaveSerializer == null)
		{
			// Lookup all the fields from this class that shouldn't be serialized.
			var noSaveMembers = new HashSet<string>();
			AddNoSaveMembers(GetType(), ref noSaveMembers);

			_contractResolver = new ServerSaveContractResolver(noSaveMembers);
			ServerSaveSerializer = new JsonSerializer
			{
				ContractResolver = _contractResolver
			};
		}
	}

	public static bool IsNoSave(string name)
	{
		return _contractResolver.IsNoSave(name);
	}

    /// <summary>
    /// NESTED excludes this member's own public properties and NoSave members from server data,
    /// while the field itself is still written.
    /// </summary>
    [NoSave(NoSaveAttribute.ELocation.NESTED)] public GoldGiftAssistant.GoldGiftState GoldGiftState = new GoldGiftAssistant.GoldGiftState();
    public string facebookID = string.Empty;
}

public class ServerSaveContractResolver : DefaultContractResolver
{
	private readonly HashSet<string> _noSaveMembers;

	public ServerSaveContractResolver(HashSet<string> noSaveMembers)
	{
		_noSaveMembers = noSaveMembers;
	}

	protected override IList<JsonProperty> CreateProperties(Type type,
		MemberSerialization memberSerialization)
	{
		// Filtering is by JSON property name, for every type serialized, not only PlayerProfile.
		var props = base.CreateProperties(type, memberSerialization).Where(p => !_noSaveMembers.Contains(p.PropertyName)).ToList();
		return props;
	}

	public bool IsNoSave(string name)
	{
		return _noSaveMembers.Contains(name);
	}
}
