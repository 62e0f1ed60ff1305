using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the map's baked lightmaps and puts them back in use (another loaded scene replaces the
/// scene's lightmaps); MapCamera.RestoreLightMaps calls Start again for that.
/// </summary>
public class LightMapManager : MonoBehaviour
{
    public Texture2D[] Lightmaps = new Texture2D[0];

    public void Start()
    {
        LightmapSettings.lightmaps = Lightmaps.Select(t => new LightmapData { lightmapFar = t }).ToArray();
    }
}
