/*
 * Over several frames, swaps each listed material's main texture for one decoded from a Resources
 * TextAsset named after that texture, and restores the original textures on destroy. The object
 * survives scene loads, and PercentComplete reports the share of materials handled so far.
 */
using UnityEngine;
using System.Collections;

public class PngMaterialReplacer : MonoBehaviour
{
    public Material[] MatsToUpdate;
    public float PercentComplete = 0f;
    private Material[] matsToRevert;
    private Texture2D[] toRevert;

    IEnumerator Start()
    {
        PercentComplete = 0f;
        DontDestroyOnLoad(gameObject);
        yield return null;
        int count = MatsToUpdate.Length;
        var bufs = new Texture2D[count];
        for (var i = 0; i < count; i++)
        {
            bufs[i] = new Texture2D(1, 1);
        }
		matsToRevert = new Material[count];
		toRevert = new Texture2D[count];
        for (int i = 0; i < count; i++) { 
            var mat = MatsToUpdate[i];
			var path = mat.mainTexture.name;
            matsToRevert[i] = mat;
            toRevert[i] = mat.mainTexture as Texture2D;
            TextAsset txt = null;

            try
            {
                // Tries the ".png" asset first. When it is absent, Load returns null and the
                // ToString call throws, which moves on to the ".jpg" asset.
                txt = Resources.Load<TextAsset>(path + ".png");
                txt.ToString();
            }
            catch
            {
                try
                {
                    txt = Resources.Load<TextAsset>(path + ".jpg");
                }
                catch
                {
                    Debug.LogError("Couldn't find texture " + path);
                }
            }
            // A material with neither asset keeps its original texture; it is already recorded for
            // reverting.
            if (txt == null) continue;
            var bytes = txt.bytes;

            bufs[i].LoadImage(bytes);
            bufs[i].name = mat.mainTexture.name;
            bufs[i].wrapMode = mat.mainTexture.wrapMode;
            bufs[i].filterMode = mat.mainTexture.filterMode;
            mat.mainTexture = bufs[i];
			// With 4 materials, this becomes 2/4 = 0.5 after the second one. The loop yields a
			// frame after each material.
			PercentComplete = (float)(i+1) / (float)MatsToUpdate.Length;
            yield return null;
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < toRevert.Length; i++)
            matsToRevert[i].mainTexture = toRevert[i];
    }
}
