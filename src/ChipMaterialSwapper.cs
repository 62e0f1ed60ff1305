/*
 * Sets the renderer's shared material to the public Material field named after the followed color
 * of the nearest parent broadcaster, with UsePrimary choosing the side. NonMatching is shown as
 * Multicolor.
 */
using UnityEngine;

// Used for dynamically updating chip based on Current Chip
public class ChipMaterialSwapper : MonoBehaviour
{
    public bool UsePrimary = true;

    public Material this[ChipColor color]
    {
        get { return (Material)this.GetMemberByName(color.ToString()); }
    }
    public Material Red;
    public Material Green;
    public Material Blue;
    public Material Yellow;
    public Material Purple;
    public Material Orange;
    public Material Black;
    public Material White;
    public Material Multicolor;

    void Start()
    {
        ChipColorBroadcaster chipColorReference = gameObject.GetComponentInParent<ChipColorBroadcaster>();

        if (chipColorReference != null)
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
        // Brown is not in the accepted set here, and there is no Brown field to resolve.
        if ((newColor >= ChipColor.Red && newColor <= ChipColor.Black) ||
            newColor == ChipColor.Multicolor)
        {
            // Assigning sharedMaterial changes which material asset this renderer uses without
            // creating a separate instance for it.
            GetComponent<Renderer>().sharedMaterial = this[newColor];
        }
    }
}
