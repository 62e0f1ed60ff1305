/*
 * Recolors the sprite, particle system and TextMeshPro text on this object when the followed color
 * of the nearest parent ChipColorBroadcaster changes. Start uses UsePrimary to pick primary or
 * secondary color and registers ColorChange with it. ColorChange maps the chip color to the public
 * Color field of the same name through the indexer, or to Matching when UseUniqueColorOnSame is
 * set and both broadcaster colors are equal. It then passes the color to each Assign method, and
 * each one does nothing when its component is missing. With no broadcaster in the parents nothing
 * is connected and the colors stay as authored.
 */
using UnityEngine;
using DG;
using TMPro;
using DG.Tweening;

// Used for dynamically updating colors based entirely on Current Chip
public class ChipColorSwapper : MonoBehaviour
{
    ChipColorBroadcaster chipColorReference;
	ParticleSystem effect;
	SpriteRenderer sprite;
	TextMeshPro text;
	/// <summary>
	/// The sorting offset already added to sprite.sortingOrder. For example, with sortingOrder 5
	/// and SpriteSortingOffset 2, the first call gives 5 + 2 - 0 = 7 and stores 2. A later call
	/// adds 2 - 2 = 0 and stays at 7.
	/// </summary>
	int appliedSortingOffset;
    
    /// <summary>
    /// Reads the public field whose name equals the enum value's name through GetMemberByName, so
    /// ChipColor.Red reads the Red field.
    /// </summary>
    public Color? this[ChipColor color]
    {
        get { return (Color)this.GetMemberByName( color.ToString()); }
    }
    public Color Red;
    public Color Green;
    public Color Blue;
    public Color Yellow;
    public Color Purple;
    public Color Orange;
    public Color Black;
    public Color White;
    public Color Brown;
    public Color Multicolor;

    /// <summary>
    /// When set, Matching replaces the mapped color whenever the broadcaster's primary and
    /// secondary colors are equal.
    /// </summary>
    public bool UseUniqueColorOnSame = false;
    public Color Matching;

    public enum FontApplicationOptions
    {
        FACE,
        OUTLINE,
        GLOW,
    }

    public FontApplicationOptions FontApplicationType;
    /// <summary>
    /// When false, sprite and particle assignments keep the component's current alpha and take only
    /// RGB. Text assignments ignore this flag.
    /// </summary>
    public bool ApplyAlpha = true;
    public bool UsePrimary = true;

    void Start()
    {
        effect = gameObject.GetComponent<ParticleSystem>();
        sprite = gameObject.GetComponent<SpriteRenderer>();
        text = gameObject.GetComponent<TextMeshPro>();
        chipColorReference = gameObject.GetComponentInParent<ChipColorBroadcaster>();

        if(chipColorReference) {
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

    // Current available application types as of 11/17/2017
    public void AssignToSprite(Color color)
    {
        if (sprite)
        {
            if (!ApplyAlpha)
            {
                color.a = sprite.color.a;
            }
            sprite.color = color;
            // The layer is overridden only when the broadcaster names one. An empty SpriteLayer
            // keeps the renderer's own layer.
            if (string.IsNullOrEmpty(chipColorReference.SpriteLayer) == false)
            {
                sprite.sortingLayerName = chipColorReference.SpriteLayer;
            }
            // Only a change of the offset is added, so repeated colour changes keep the same order.
            sprite.sortingOrder += chipColorReference.SpriteSortingOffset - appliedSortingOffset;
            appliedSortingOffset = chipColorReference.SpriteSortingOffset;
        }
    }
    public void AssignToParticleSystem(Color color)
    {
        if (effect)
        {
            if (!ApplyAlpha)
            {
                color.a = effect.startColor.a;
            }
            effect.startColor = color;
        }
    }
    public void AssignToTextMeshPro(Color color)
    {
        if (text)
        {
            switch (FontApplicationType)
            {
                case FontApplicationOptions.FACE:
                    text.faceColor = color;
                    break;
                case FontApplicationOptions.OUTLINE:
                    text.outlineColor = color;
                    break;
                case FontApplicationOptions.GLOW:
                    // A zero duration makes the glow tween apply the color at once instead of
                    // animating it.
                    text.DOGlowColor(color, 0);
                    break;
            }
        }
    }

    public void ColorChange(ChipColor newColor)
    {
        if (newColor == ChipColor.NonMatching)
        {
            newColor = ChipColor.Multicolor;
        }
        // Only Red through Black in enum order, Multicolor and Brown recolor. Any other value
        // leaves the current colors untouched.
        if ( (newColor >= ChipColor.Red && newColor <= ChipColor.Black) ||
            newColor == ChipColor.Multicolor || newColor == ChipColor.Brown)
        {
            // In the Chip.ChipColors fallback, Multicolor takes a random entry by casting an
            // integer from 0 to 5 to ChipColor, since the integer Random.Range excludes its upper
            // bound.
            Color assign = this[newColor] ?? Chip.ChipColors[newColor == ChipColor.Multicolor ? (ChipColor)Random.Range(0, 6) : newColor];
            // The check reads both broadcaster colors, whichever side UsePrimary follows.
            if (UseUniqueColorOnSame && chipColorReference.primaryColor.Value == chipColorReference.secondaryColor.Value)
            {
                assign = Matching;
            }
            AssignToSprite(assign);
            AssignToParticleSystem(assign);
            AssignToTextMeshPro(assign);
        }
    }
}
