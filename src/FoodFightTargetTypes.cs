/*
 * The four kinds of target in a food fight.
 */
using UnityEngine;

public enum FoodFightTargetTypes {
	Orson,
	Thingamaguy,
	Barrel, 
	Crates
}
