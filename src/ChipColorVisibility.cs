/*
 * Shows or hides this GameObject depending on whether the chip colors of the parent broadcaster's
 * primary and secondary views fall in a configured set. ChipChange is connected to both view
 * observables and recomputes visibility from both current views whenever either one changes.
 * VisibleIf decides which sides are tested and how the results combine.
 */
using System.Linq;
using UnityEngine;

public class ChipColorVisibility : MonoBehaviour
{
    public enum ApplicationType {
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
    /// Together with ExtraChipColors, this forms the set of colors tested by Equals.
    /// </summary>
    [SerializeField] ChipColor ChipColor;
    public ChipColor[] ExtraChipColors;

    ChipColorBroadcaster chipReference;

    void Start()
    {
        chipReference = gameObject.GetComponentInParent<ChipColorBroadcaster>();

        if (chipReference)
        {
            chipReference.primaryView.Connect(ChipChange,false);
            chipReference.secondaryView.Connect(ChipChange, true);
        }
    }

    /// <summary>
    /// True when compare is ChipColor or appears in ExtraChipColors. It takes a ChipColor, so it is
    /// an overload and doesn't replace object.Equals(object).
    /// </summary>
    private bool Equals (ChipColor compare)
    {
        return this.ChipColor == compare || this.ExtraChipColors.Contains(compare);
    }

    public void ChipChange(ChipViewComponent newChip)
    {
        // The argument is ignored and both sides are read from the broadcaster, so a change on
        // either side gives the same result.
        var primarycolor = chipReference.primaryView.Value.chipColor;
        var secondarycolor = chipReference.secondaryView.Value.chipColor;
        var isVisible = false;
        switch (VisibleIf) {
            case ApplicationType.PRIMARY_MATCH:
                isVisible = Equals(primarycolor);
                break;
            case ApplicationType.SECONDARY_MATCH:
                isVisible = Equals(secondarycolor);
                break;
            case ApplicationType.PRIMARY_NOT_MATCH:
                isVisible = !Equals(primarycolor);
                break;
            case ApplicationType.SECONDARY_NOT_MATCH:
                isVisible = !Equals(secondarycolor);
                break;
            case ApplicationType.BOTH_MATCH:
                isVisible = Equals(primarycolor) && Equals(secondarycolor); 
                break;
            case ApplicationType.ONE_MATCHES:
                isVisible = Equals(primarycolor) || Equals(secondarycolor);
                break;
            case ApplicationType.NONE_MATCH:
                // The complement of ONE_MATCHES. With ChipColor Red, primary Red and secondary
                // Blue, PRIMARY_MATCH and ONE_MATCHES show the object, while BOTH_MATCH and
                // NONE_MATCH hide it.
                isVisible = !Equals(primarycolor) && !Equals(secondarycolor);
                break;
        }

        gameObject.SetActive(isVisible);
    }
}
