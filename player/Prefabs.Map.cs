// The world map's prefabs: the coin a fallen factory leaves ("Map/HMCFactoryCoin"), the challenge path's level button
// ("Map/ChallengeLevelButton"), each character's intro content ("OnDemandCharacterIntroUI/<character>"), and the
// ContentAssistant the map takes them from, among the core's services since the map wakes before any level.
using System;
using UnityEngine;
using UnityEngine.UI;

static partial class Prefabs
{
	static partial void MapPrefabs()
	{
		Engine.RegisterResource(ResourceCategory.Map + "/HMCFactoryCoin", () => Make.Prefab("HMCFactoryCoin"));
		Engine.RegisterResource(ResourceCategory.Map + "/ChallengeLevelButton", () => Scenes.LevelButton<ChallengeLevelButton>(Make.Prefab("ChallengeLevelButton")));
		foreach (TBCharacter.ECharacter character in Enum.GetValues(typeof(TBCharacter.ECharacter)))
			Engine.RegisterResource("OnDemandCharacterIntroUI/" + character, () =>
			{
				var content = Make.Prefab(character.ToString(), typeof(CharacterIntroUI));
				Make.Text("Name", content.transform, character.ToString());
				content.GetComponent<CharacterIntroUI>().closeButton = Make.Add<Button>(Make.Obj("Close", content.transform));
				return content;
			});
	}

	static partial void CoreMap(Transform core)
	{
		var content = (GameObject)Content();
		content.transform.SetParent(core, false);
		var assistant = content.GetComponent<ContentAssistant>();
		assistant.NameToCategory["HMCFactoryCoin"] = ResourceCategory.Map;
		assistant.NameToCategory["ChallengeLevelButton"] = ResourceCategory.Map;
	}
}
