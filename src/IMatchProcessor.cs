/*
 * Adds pattern search to the matchable grid: over the whole board, around one cell, or as a
 * potential-match test at a cell with a mask.
 */
using System.Collections.Generic;

public interface IMatchProcessor : IMatchable2DArray
{
    IList<MatchedPattern> FindMatchedPatterns(Pattern[] patterns);
    IList<MatchedPattern> FindMatchedPatternsAroundPosition(Pattern[] patterns, int x, int y, bool doReverseAdditionalMatching);
    bool CheckForPotentialPatternMatch(Pattern[] patterns, int x, int y, int matchingMask);
}
