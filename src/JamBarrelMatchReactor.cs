/*
 * Overrides post-match spawning with an empty body, so the base spawn never runs.
 */
using SharedCore;
using UnityEngine;

public class JamBarrelMatchReactor : MatchedChipReactor {
	public override void DoPostMatchSpawn(Solution solution) {
	}
}
