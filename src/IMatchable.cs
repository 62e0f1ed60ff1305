/*
 * An item that can be matched, with a matching mask and a way to set its matchable axes.
 */
using System.Collections.Generic;

public interface IMatchable
{
    int MatchingMask { get; }
    void SetMatchableAxes(List<int> matchableValues);
}
