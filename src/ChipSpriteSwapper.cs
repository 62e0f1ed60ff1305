/*
 * Swaps the sprite on this object's SpriteRenderer and SpriteDeformerAnimation to match the
 * followed color of the nearest parent ChipColorBroadcaster. Start caches both components and
 * connects ColorChange to the primary or secondary color, as UsePrimary selects. ColorChange maps
 * the color to the public Sprite field of the same name, or to Matching when UseUniqueSpriteOnSame
 * is set and both broadcaster colors are equal. It then writes the sprite to whichever of the two
 * components exist.
 */
using UnityEngine;
using Medvedya.SpriteDeformerTools;

// Used for dynamically updating sprites based entirely on Current Chip
public class ChipSpriteSwapper : MonoBehaviour
{
    ChipColorBroadcaster chipColorReference;
    SpriteRenderer self;
    SpriteDeformerAnimation spriteDeformer;

    public Sprite this[ChipColor color]
    {
        get { return (Sprite)this.GetMemberByName(color.ToString()); }
    }
    public Sprite Red;
    public Sprite Green;
    public Sprite Blue;
    public Sprite Yellow;
    public Sprite Purple;
    public Sprite Orange;
    public Sprite Black;
    public Sprite White;
    public Sprite Brown;
    public Sprite Multicolor;

    public bool UseUniqueSpriteOnSame = false;
    public Sprite Matching;
    public bool UsePrimary = true;

    void Start()
    {
        self = gameObject.GetComponent<SpriteRenderer>();
        spriteDeformer = GetComponent<SpriteDeformerAnimation>();
        chipColorReference = gameObject.GetComponentInParent<ChipColorBroadcaster>();

        if (chipColorReference) {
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
        // Values other than Red through Black, Multicolor and Brown leave the current sprite in
        // place.
        if (
            (newColor >= ChipColor.Red && newColor <= ChipColor.Black) ||
            newColor == ChipColor.Multicolor || newColor == ChipColor.Brown
            )
        {
            Sprite sprite;

            // Matching wins over the per-color sprite whichever side is followed. For example,
            // primary and secondary both Blue gives Matching and not the Blue sprite.
            if (UseUniqueSpriteOnSame && chipColorReference.primaryColor.Value == chipColorReference.secondaryColor.Value) { 
                sprite = Matching;
            }
            else
            {
                sprite = this[newColor];
            }

            if (self)
            {
                self.sprite = sprite;
            }

            if(spriteDeformer)
            {
                spriteDeformer.sprite = sprite;
            }
        }
    }
}
