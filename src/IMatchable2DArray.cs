/*
 * A width-by-height grid of IMatchable items, read and written by x and y, with in-bounds neighbor
 * lookup.
 */
using System.Collections.Generic;

public interface IMatchable2DArray
{
    int Width { get; }
    int Height { get; }

    IMatchable GetMatchable(int x, int y);
    void SetMatchable(int x, int y, IMatchable matchableItem);

    IEnumerable<int2> GetInBoundsNeighborIndices(int2 focalIndex);
    void InitializeMatchableArray(int width, int height);
}
