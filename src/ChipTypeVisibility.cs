/*
 * Shows or hides this GameObject depending on the chip type strings of the parent broadcaster's
 * primary and secondary views. ChipChange is connected to both view observables and re-evaluates
 * both sides on any change. VisibleIf selects which sides are tested and how the results combine,
 * as in the color-based visibility check.
 */
using System.Linq;
using UnityEngine;

public class ChipTypeVisibility : MonoBehaviour
{
    public enum ApplicationType
    {
        PRIMARY_MATCH,
        SECONDARY_MATCH,
        PRIMARY_NOT_MATCH,
        SECONDARY_NOT_MATCH,
        BOTH_MATCH,
        ONE_MATCHES,
        NONE_MATCH
    }

    public ApplicationType VisibleIf = ApplicationType.PRIMARY_MATCH;

    /// <summary>
    /// Matching is a substring test: a side matches when its chip type occurs anywhere in this
    /// string. For example, "Bomb,Rocket" matches a chip type of "Rocket", and also partial names
    /// such as "Rock". An empty chip type matches any value.
    /// </summary>
    public string ChipType;  
    ChipColorBroadcaster chipReference;

    void Start()
    {
        chipReference = gameObject.GetComponentInParent<ChipColorBroadcaster>();

        if (chipReference)
        {
            chipReference.primaryView.Connect(ChipChange, false);
            chipReference.secondaryView.Connect(ChipChange, true);
        }
    }

    /// <summary>
    /// The argument is ignored, and both views are read from the broadcaster on every call.
    /// </summary>
    public void ChipChange(ChipViewComponent newChip)
    {
        bool isVisible = false;
        switch (VisibleIf) {
            case ApplicationType.PRIMARY_MATCH:
                isVisible = this.ChipType.Contains(chipReference.primaryView.Value.ChipType);
                break;
            case ApplicationType.SECONDARY_MATCH:
                isVisible = this.ChipType.Contains(chipReference.secondaryView.Value.ChipType);
                break;
            case ApplicationType.PRIMARY_NOT_MATCH:
                isVisible = !this.ChipType.Contains(chipReference.primaryView.Value.ChipType);
                break;
            case ApplicationType.SECONDARY_NOT_MATCH:
                isVisible = !this.ChipType.Contains(chipReference.secondaryView.Value.ChipType);
                break;
            case ApplicationType.BOTH_MATCH:
                isVisible = this.ChipType.Contains(chipReference.primaryView.Value.ChipType) && this.ChipType.Contains(chipReference.secondaryView.Value.ChipType);
                break;
            case ApplicationType.ONE_MATCHES:
                isVisible = this.ChipType.Contains(chipReference.primaryView.Value.ChipType) || this.ChipType.Contains(chipReference.secondaryView.Value.ChipType);
                break;
            case ApplicationType.NONE_MATCH:
                // Shown only when neither side's type occurs in ChipType, which is the complement
                // of ONE_MATCHES.
                isVisible = !this.ChipType.Contains(chipReference.primaryView.Value.ChipType) && !this.ChipType.Contains(chipReference.secondaryView.Value.ChipType);
                break;
        }

        gameObject.SetActive(isVisible);
    }
}
