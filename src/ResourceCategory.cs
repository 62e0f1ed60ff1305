/*
 * Categories for grouping game resources.
 */
using UnityEngine;

public enum ResourceCategory
{
	Blocks,
	Unders,
	Characters,
	CreatedLevels,
	Effects,
	Items,
	ScenarioEffects,
	SpecialChips,
	Minigames,
	ColorWheelSlice,
	MixEffects,
	Foods,
	UI,
	M4H,
	M4V,
	MTL,
	MultiBoardLevels,
    SuperFoods,
    NorvedexFoods,
    CherryChips,
    Tutorials,
    SlotEdges,
    Textures,
    Map,
    FoodFightVisual,
    ResourceUncategorized,
    Boosts,
    LazyCharacterIntroUI,
    UndersView,

	/// <summary>
	/// Kept last so that its value, counting from zero, equals the number of categories above it.
	/// </summary>
	MAX
}
