/*
 * Sets the main texture on this object's renderer to the public Texture2D field named after the
 * followed color of the nearest parent broadcaster. The texture is updated through ColorChange
 * each time that color changes, and NonMatching is shown as Multicolor.
 */
using UnityEngine;

// Used for dynamically updating texture based entirely on Current Chip
public class ChipTextureSwapper : MonoBehaviour
{
    public bool UsePrimary = true;

    public Texture2D this[ChipColor color]
    {
        get { return (Texture2D)this.GetMemberByName(color.ToString()); }
    }
    public Texture2D Red;
    public Texture2D Green;
    public Texture2D Blue;
    public Texture2D Yellow;
    public Texture2D Purple;
    public Texture2D Orange;
    public Texture2D Black;
    public Texture2D White;
    public Texture2D Brown;
    public Texture2D Multicolor;

    void Start()
    {
        ChipColorBroadcaster chipColorReference = gameObject.GetComponentInParent<ChipColorBroadcaster>();

        if(chipColorReference)
        {
            if (UsePrimary)
            {
                chipColorReference.primaryColor.Connect(ColorChange, true);
            }
            else
            {
                chipColorReference.secondaryColor.Connect(ColorChange, true);
            }
        }
    }

    public void ColorChange(ChipColor newColor)
    {
        if (newColor == ChipColor.NonMatching)
        {
            newColor = ChipColor.Multicolor;
        }
        if ((newColor >= ChipColor.Red && newColor <= ChipColor.Black) ||
            newColor == ChipColor.Multicolor || newColor == ChipColor.Brown)
        {
            // Renderer.material returns this renderer's own material instance, creating one on
            // first access, so the texture change doesn't reach other renderers that share the
            // material.
            GetComponent<Renderer>().material.mainTexture = this[newColor];
        }
    }
}
