/*
 * Shows a clone of the parent broadcaster's primary or secondary chip view in place of this
 * object's own SpriteRenderer. Awake records that renderer's sorting layer and order and then
 * hides it. Every view change destroys the previous clone and builds a new one, parented and
 * placed at this transform. LateUpdate then copies the hidden renderer's alpha onto every
 * SpriteRenderer in the clone each frame, so fading the hidden original also fades the copy.
 */
using UnityEngine;

// Used for Duplicating other chip views
public class ChipVisualCopier : MonoBehaviour
{
    SpriteRenderer hiddenOriginal;
    GameObject currentView;
    ChipColorBroadcaster chipColorReference;
    string layer;
    int order;

    public bool UsePrimary = true;
    public bool UpdateAlpha = true;

    void Awake ()
    {
        hiddenOriginal = gameObject.GetComponent<SpriteRenderer>();

        if (hiddenOriginal)
        {
            layer = hiddenOriginal.sortingLayerName;
            order = hiddenOriginal.sortingOrder;
            // The original is kept only as a source of layer, order and alpha, so it is disabled
            // and not destroyed.
            hiddenOriginal.enabled = false;
        }

        chipColorReference = gameObject.GetComponentInParent<ChipColorBroadcaster>();

        if (chipColorReference)
        {
            if (UsePrimary)
            {
                chipColorReference.primaryView.Connect(ColorChange, true);
            }
            else
            {
                chipColorReference.secondaryView.Connect(ColorChange, true);
            }
        }
	}

    private void LateUpdate()
    {
        AssignAlpha();
    }

    void AssignAlpha ()
    {
        if (UpdateAlpha && hiddenOriginal && currentView)
        {
            var copies = currentView.GetComponentsInChildren<SpriteRenderer>();
            foreach (var copy in copies)
            {
                copy.color = new Color(copy.color.r, copy.color.g, copy.color.b, hiddenOriginal.color.a);
            }
        }
    }
	
	public void ColorChange(ChipViewComponent newColor)
    {
        if (currentView)
        {
            // Destroy is deferred to the end of the frame, so for that frame the old clone still
            // exists next to the new one.
            Destroy(currentView);
        }
        // A null view leaves nothing shown, because the old clone has already been destroyed.
        if (newColor == null)
        {
            return;
        }
        // The renderer's own layer and order are used only when there is no broadcaster or its
        // SpriteLayer is empty, and the recorded layer is non-empty. Otherwise the broadcaster's
        // SpriteLayer and SpriteSortingOffset are passed.
        bool assignCustomLevel = (chipColorReference == null || string.IsNullOrEmpty(chipColorReference.SpriteLayer)) && !string.IsNullOrEmpty(layer);
        currentView = newColor.CloneVisual(false, assignCustomLevel ? layer : chipColorReference.SpriteLayer, assignCustomLevel ? order : chipColorReference.SpriteSortingOffset);
        currentView.transform.SetParentNoScale(this.transform, false);
        // The position is set after parenting, so the clone sits exactly on this object.
        currentView.transform.position = this.transform.position;
    }
}
