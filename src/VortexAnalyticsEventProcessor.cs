/*
 * Converts an EventMonitor into a VortexEvent and submits it through BackendService. It skips
 * ignored event ids, adds a persistent running event count, and copies each typed data collection.
 * A key found in OctopusKeys is renamed to its mapped column name, and any other key is passed
 * through unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVDEFEN.Model;
using SyleRex.TG.Core.Model.Responses.Vortex;
using UnityEngine;

public class VortexAnalyticsEventProcessor : IAnalyticsEventProcessor
{
  protected const string eventCountKey = "eventCountKey";
  /// <summary>
  /// Event ids listed here produce no VortexEvent and do not advance the stored count.
  /// </summary>
  protected HashSet<int> _eventIdsToIgnore;

  public VortexAnalyticsEventProcessor()
  {
    HashSet<int> eventIdsToIgnore = new HashSet<int>();
    eventIdsToIgnore.Add(999);
    _eventIdsToIgnore = eventIdsToIgnore;
  }

  public void DispatchEventFromMonitor(EventMonitor monitor)
  {
    // The check runs before the counter update, so an ignored event leaves the count unchanged.
    if (_eventIdsToIgnore.Contains(monitor.EventID))
    {
      return;
    }

    VortexEvent vortexEvent = new VortexEvent();

    vortexEvent.SetValue("event_id", monitor.EventID);

    // Seeding the key with zero makes the first counted event one. The count is saved to
    // PlayerPrefs, so it carries over between sessions; for example, a stored 4 becomes 5 and is
    // sent as attr45.
    if (!PlayerPrefs.HasKey(eventCountKey))
    {
      PlayerPrefs.SetInt(eventCountKey, 0);
    }
    PlayerPrefs.SetInt(eventCountKey, PlayerPrefs.GetInt(eventCountKey) + 1);
    PlayerPrefs.Save();
    vortexEvent.SetValue("attr45", PlayerPrefs.GetInt(eventCountKey));

    // The five loops follow one pattern for integer, float, bool, string and DateTime data.
    // Numeric and bool values are cast to nullable types to pick the matching SetValue overload.
    foreach (var pair in monitor.IntegerData)
    {
      if (OctopusKeys.ContainsKey(pair.Key))
      {
        // An incoming key may be renamed to a column such as attr45 or event_id, and that write
        // comes after the earlier ones.
        vortexEvent.SetValue(OctopusKeys[pair.Key], (int?)pair.Value);
      }
      else
      {
        vortexEvent.SetValue(pair.Key, (int?)pair.Value);
      }
    }

    foreach (var pair in monitor.FloatData)
    {
      if (OctopusKeys.ContainsKey(pair.Key))
      {
        vortexEvent.SetValue(OctopusKeys[pair.Key], (float?)pair.Value);
      }
      else
      {
        vortexEvent.SetValue(pair.Key, (float?)pair.Value);
      }
    }

    foreach (var pair in monitor.BoolData)
    {
      if (OctopusKeys.ContainsKey(pair.Key))
      {
        vortexEvent.SetValue(OctopusKeys[pair.Key], (bool?)pair.Value);
      }
      else
      {
        vortexEvent.SetValue(pair.Key, (bool?)pair.Value);
      }
    }

    foreach (var pair in monitor.StringData)
    {
      if (OctopusKeys.ContainsKey(pair.Key))
      {
        vortexEvent.SetValue(OctopusKeys[pair.Key], pair.Value);
      }
      else
      {
        vortexEvent.SetValue(pair.Key, pair.Value);
      }
    }

    // DateTime values are passed as they are, with no nullable cast.
    foreach (var pair in monitor.DateTimeData)
    {
      if (OctopusKeys.ContainsKey(pair.Key))
      {
        vortexEvent.SetValue(OctopusKeys[pair.Key], pair.Value);
      }
      else
      {
        vortexEvent.SetValue(pair.Key, pair.Value);
      }
    }

    // The event is handed to the BackendService singleton; this method sends nothing itself.
    MonoService<BackendService>.Instance.SubmitVortexEvent(vortexEvent);
  }
  
  /// <summary>
  /// A static table maps monitor keys to generic column names. Several source keys share one target
  /// column, such as key1 or attr36, so one event carrying two of them writes the same column
  /// twice.
  /// </summary>
  static NiceDictionary<string, string> OctopusKeys = new NiceDictionary<string, string> { 

    {"LevelNum","key1"},
    {"RegionID","key1"},
    {"LastLevelPlayed","key1"},
    {"DevicePlatformID","key1"},
    {"ChallengePathNum","key1"},
    {"MatchingSecondaryIDType","key1"},
    {"video type","key1"},
    {"gift type","key1"},
    {"dialogue type","key1"},
    {"ExperimentID","key1"},
    {"reward type","key1"},
    {"CountryID","key2"},
    {"video source","key2"},
    {"ExperimentVariantID","key2"},
    {"gift source","key2"},
    {"LevelVersion","key2"},
    {"reward source","key2"},
    {"PackageConsumed","key3"},
    {"CharacterID","key3"},
    {"LanguageID","key3"},
    {"BoardNum","key4"},
    {"ChallengePathID","key4"},
    {"DevicePaidSourceID","key5"},
    {"VariantID","key5"},

    {"LevelAlreadyPassed","attr1"},
    {"Gender","attr1"},
    {"BoardAlreadyPassed","attr1"},
    {"ChallengePathAlreadyPassed","attr1"},
    {"DaysSinceLastSessionStart","attr1"},
    {"AppFbRequests","attr1"},
    {"NonAppFbRequests","attr2"},
    {"permission granted","attr1"},
    {"Birthday","attr2"},
    {"NumAttemptsOnChallengePart1","attr2"},
    {"TotalPaid","attr2"},
    {"LoadTime","attr2"},
    {"ScreenHeight","attr2"},
    {"NumMovePurchases","attr2"},
    {"ScreenWidth","attr3"},
    {"FriendsCount","attr3"},
    {"NumGamesPlayed","attr3"},
    {"NumMovesPurchased","attr3"},
    {"NumAttemptsOnChallengePart2","attr3"},

    {"NumBoardsToPassLevel","attr4"},
    {"NumTargetsToPassBoard","attr4"},
    {"AppStoreCountryID","attr4"},
    {"NumAttemptsOnChallengePart3","attr4"},
    {"SoundFX","attr4"},
    {"DiagonalScreenSize","attr4"},
    {"NumBoardsPassedOnLevel","attr5"},
    {"NumTargetsAchievedOnBoard","attr5"},
    {"MusicEnabled","attr5"},
    {"DeviceYear","attr5"},
    {"Passed","attr6"},
    {"PushNotificationsDisabled","attr6"},
    {"CpuCoreCount","attr6"},
    {"MovesAvailable","attr7"},
    {"CpuClockSpeed","attr7"},
    {"MovesTaken","attr8"},
    {"MemoryAmount","attr8"},
    {"NumMatchesAndMixesFromSwaps","attr9"},
    {"NumMatchesAndMixesNotFromSwaps","attr10"},
    {"NumShuffles","attr11"},
    {"NumM4VActivated","attr12"},
    {"NumM4HActivated","attr13"},
    {"NumSuperfoodActivated","attr14"},
    {"NumMTLActivated","attr15"},
    {"NumM5Activated","attr16"},
    {"MovesAvailableOnLevel","attr17"},
    {"NumTimesExtraMovesPurchased","attr19"},
    {"NumBoostsActivated","attr20"},
    {"TotalTimeSpent","attr21"},
    {"ScoreAchieved","attr22"},
    {"ScoreRequired","attr23"},
    {"LeaderboardRanking","attr24"},
    {"MinFPS","attr34"},
    {"AverageFPS","attr35"},
    {"GooglePlayUID","attr36"},
    {"MergedPrimaryPQID","attr36"},
    {"DeviceIdType","attr36"},
    {"CurrencyCode","attr36"},
    {"FacebookUid","attr36"},
    {"iOSUID","attr37"},
    {"MergedSecondaryPQID","attr37"},
    {"FirstName","attr37"},
    {"NetworkType","attr38"},
    {"LastName","attr38"},
    {"DeviceModel","attr39"},
    {"Email","attr39"},

    {"RegionNumber","key1"},
    {"RewardVariant","key2"},
    {"UnlimitedLivesType","attr1"},
    {"StarsOnLevelStart", "key5"},
    {"StarsEarned", "attr2"},
    {"NumBoost1", "attr2"},
    {"NumBoost2", "attr3"},
    {"NumBoost3", "attr4"}
  };
}
