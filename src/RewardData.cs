using System;
using System.Collections.Generic;
using Boosts;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Config;

/// <summary>
/// One reward: what (Type) and how much (Amount: coins, lives, boosts or minutes of unlimited
/// lives). A Boost reward also names the boost and the character it belongs to.
/// </summary>
[Serializable]
public class RewardData
{
	public RewardType Type;
	public int Amount;
	public Boost BoostType;
	public TBCharacter.ECharacter BoostCharacter;

	/// <summary>
	/// Reads a reward from a config entry {"type", "amount"[, "boost", "character"]}, names matched
	/// without case. A missing type or amount throws, which ends a list of rewards.
	/// </summary>
	public static RewardData RewardFromJsonObject(object entry)
	{
		var jObject = entry as JObject;
		var d = (jObject != null ? jObject.ToObject<Dictionary<string, object>>() : entry).CreateIgnoreCaseDictionary();
		var reward = new RewardData
		{
			Type = (RewardType)Enum.Parse(typeof(RewardType), d["type"].ToString(), true),
			Amount = Convert.ToInt32(d["amount"])
		};
		if (d.ContainsKey("boost"))
			reward.BoostType = (Boost)Enum.Parse(typeof(Boost), d["boost"].ToString(), true);
		if (d.ContainsKey("character"))
			reward.BoostCharacter = (TBCharacter.ECharacter)Enum.Parse(typeof(TBCharacter.ECharacter), d["character"].ToString(), true);
		return reward;
	}

	/// <summary>
	/// Reads a reward from remote config at path (path.type, path.amount[, path.boost,
	/// path.character]). A missing type or amount throws.
	/// </summary>
	public static RewardData RewardFromConfig(BaseConfigDataAgregator config, string path)
	{
		var reward = new RewardData
		{
			Type = (RewardType)Enum.Parse(typeof(RewardType), config.GetString(path + ".type"), true),
			Amount = config.GetInt(path + ".amount")
		};
		string name;
		if (config.TryGetString(path + ".boost", out name))
			reward.BoostType = (Boost)Enum.Parse(typeof(Boost), name, true);
		if (config.TryGetString(path + ".character", out name))
			reward.BoostCharacter = (TBCharacter.ECharacter)Enum.Parse(typeof(TBCharacter.ECharacter), name, true);
		return reward;
	}
}
