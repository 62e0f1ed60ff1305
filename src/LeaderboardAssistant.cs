/*
 * Collects friends' per-level scores once FacebookAssistant announces that the friends' public
 * vaults are ready. For each friend with a scores entry, it keeps the raw token, parses it into
 * level-to-score pairs stored level first and friend second, and tracks that friend's highest
 * level with a positive score. Results accumulate across broadcasts; entries are overwritten but
 * never removed.
 */
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using Newtonsoft.Json.Linq;
using SharedCore;
using UnityEngine;

public class LeaderboardAssistant : MonoService<LeaderboardAssistant>
{
    /// <summary>
    /// Raw scores JSON per friend id, returned as-is by GetFriendsScores.
    /// </summary>
    public Dictionary<string, JToken> FriendScores = new Dictionary<string, JToken>();

    public Dictionary<int, Dictionary<string,int>> LevelScores = new Dictionary<int, Dictionary<string, int>>();
    // Per friend, the highest main-path level with a score; true once friends' vaults arrived.
    public Dictionary<string, int> MainPathLeaderboard = new Dictionary<string, int>();
    /// <summary>
    /// Set at the start of every broadcast, even when no friend has vault data.
    /// </summary>
    public bool IsOnPublicVaultsReady;

    #region Monobehaviour API

    // On coming alive with the core services, before the map's friend avatars listen, so the scores are in when they read them.
    void OnEnable()
    {
        Messenger.AddListener("FacebookAssistant.OnPublicVaultsReady", OnPublicVaultsReady);
    }

    #endregion

    private void OnPublicVaultsReady()
    {
        IsOnPublicVaultsReady = true;
        if (MonoService<FacebookAssistant>.Instance.FriendsPublicVaultData.Count < 1)
        {
            return;
        }


        foreach (var item in MonoService<FacebookAssistant>.Instance.FriendsPublicVaultData)
        {
            var scores = item.Value["scores"];
            var friendId = item.Key;
            if (scores == null)
            {
                continue;
            }

            FriendScores[friendId] = scores;

            // Failures are caught per friend: a non-numeric level key makes int.Parse throw, which
            // skips the rest of that friend's scores while later friends are still read.
            try
            {
                var mappingsCached = Json.Deserialize(scores.ToString()) as Dictionary<string, object>;
                if (mappingsCached != null)
                {
                    foreach (KeyValuePair<string, object> keyValuePair in mappingsCached)
                    {
                        var score = -1;
                        var level = int.Parse(keyValuePair.Key);
                        if (int.TryParse(keyValuePair.Value.ToString(), out score))
                        {
                            if (!LevelScores.ContainsKey(level))
                            {
                                LevelScores[level] = new Dictionary<string, int>();
                            }
                            LevelScores[level][friendId] = score;
                            int best;
                            // For example, scores of {3:1200, 5:800, 7:0} leave the friend at
                            // level 5, because level 7 has a zero score.
                            if (score > 0 && (!MainPathLeaderboard.TryGetValue(friendId, out best) || best < level))
                                MainPathLeaderboard[friendId] = level;
                        }
                        else
                        {
                            Debug.LogError("Can't get score value");
                        }
                    }
                }
                else
                {
                    Debug.LogError("mappingsCached == null");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

        }
    }

    /// <summary>
    /// Returns null when the friend had no scores entry or no broadcast has arrived yet.
    /// </summary>
    public JToken GetFriendsScores(string userFBId)
    {
        if (FriendScores.ContainsKey(userFBId))
        {
            return FriendScores[userFBId];
        }
        else
        {
            return null;
        }
    }
}
