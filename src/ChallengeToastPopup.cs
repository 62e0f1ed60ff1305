/*
 * A toast identified by an accessory target type, a target count and a name for non-accessory
 * targets, which ChallengeToastManager uses to pick it. Enabling sets the static CanShowArrow
 * flag; OnHideAnim deactivates the toast and clears the flag.
 */
using UnityEngine;

public class ChallengeToastPopup : MonoBehaviour
{
    public ChallengeToastPopup.Targets TargetType;
    public string NotAccesoryTargetName = "OverrideForNonAccessoryTargets";
    public int TargetsCount = 1;

    public enum Targets
    {
        NotAnAccessoryLevel,
        Baskets,
        SourDrops,
        Jam,
        CoffeeBean
    }

    public static bool CanShowArrow = false;
  
    private void OnHideAnim()
    {
        gameObject.SetActive (false);
        CanShowArrow = false;
    }

    private void OnEnable()
    {
        CanShowArrow = true;
    }

    private void ShowArrow()
    {
        
    }

    public void HideMultiboardIndicator()
    {
    }

    public void ShowMultiboardIndicator()
    {
        if (FieldInfoBarController.Instance)
        {
            FieldInfoBarController.Instance.ShowMultiboardProgressIndicator();
        }
    }
}
