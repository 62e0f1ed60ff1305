/*
 * A scenario effect run as a coroutine on a character with named arguments.
 */
using UnityEngine;
using System.Collections.Generic;

public interface IScenarioEffect {
	System.Collections.IEnumerator Activate(Character character, Dictionary<string,object> dict);
}
