using UnityEngine;

/// <summary>
/// The player's figure on the map; it walks from level node to level node with its spline walker.
/// </summary>
public class PlayerAvatar : MonoBehaviour
{
    private AvatarSplineWalker _splineWalker;

    public AvatarSplineWalker SplineWalker
    {
        get
        {
            if (!_splineWalker)
            {
                _splineWalker = GetComponentInChildren<AvatarSplineWalker>(true);
            }
            return _splineWalker;
        }
    }
}
