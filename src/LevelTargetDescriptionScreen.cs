/*
 * Fills a target info screen: on enable it takes the main target from the assigned icon, then sets
 * the localization terms of the title and description from that target's name and forces both to
 * re-localize. Target names map to fixed term keys, and any unknown name falls back to the picnic
 * basket terms.
 */
using I2.Loc;
using UnityEngine;

public class LevelTargetDescriptionScreen : MonoBehaviour
{
    public Localize TargetDescriptionLocalize;
    public Localize TargetInfoLocalize;
    private TargetData myTarget;
    public ColorTargetIcon targetIcon;

    private void OnEnable()
    {
        // The target is read first: with none (a level with a score goal only) both updates below show the score goal.
        UpdateLevelTargetDescription();
        UpdateTargetInfoTitle();
        UpdateTargetDescription();
    }

    private void UpdateLevelTargetDescription()
    {
        // With no selected level myTarget keeps its previous value, so the terms may reflect the
        // last shown target.
        if (Level.Selected == null)
        {
            return;
        }
        myTarget = targetIcon.mainTarget;
    }

    private void UpdateTargetDescription()
    {
        if (TargetDescriptionLocalize)
        {
            TargetDescriptionLocalize.Term = myTarget != null ? GetTargetDescriptionKey(myTarget.Name) : "ScoreTargetText";
            // Passing true forces the text to refresh now with the new term.
            TargetDescriptionLocalize.OnLocalize(true);
        }
    }

    private void UpdateTargetInfoTitle()
    {
        if (TargetInfoLocalize)
        {
            TargetInfoLocalize.Term = myTarget != null ? GetTargetLocalizeKey("Target_", myTarget.Name) : "Target_Score";
            TargetInfoLocalize.OnLocalize(true);
        }
    }
    /// <summary>
    /// Example: prefix "Target_" and name "DropCombine" gives "Target_SourDrop"; "FoodChipBrown"
    /// gives "Target_CoffeeBeans".
    /// </summary>
    private string GetTargetLocalizeKey(string prefix, string targetName)
    {
        switch (targetName)
        {
            case "Basket":
                return prefix + "PicnicBasket";
            case "FoodFight":
                return prefix + "FoodFight";
            case "DropCombine":
                return prefix + "SourDrop";
            case "Salt":
                return prefix + "Salt";
            case "PeanutButter":
                return prefix + "PeanutButter";
            case "Jam":
                return prefix + "Jam";
            case "FoodChipBrown":
                return prefix + "CoffeeBeans";
            default:
                return prefix + "PicnicBasket";
        }
    }

    /// <summary>
    /// Same name mapping as GetTargetLocalizeKey but with a TargetText suffix; keep both switches
    /// in step when adding targets.
    /// </summary>
    private string GetTargetDescriptionKey(string targetName)
    {
        switch (targetName)
        {
            case "Basket":
                return "PicnicBasketTargetText";
            case "FoodFight":
                return "FoodFightTargetText";
            case "DropCombine":
                return "SourDropTargetText";
            case "Salt":
                return "SaltTargetText";
            case "PeanutButter":
                return "PeanutButterTargetText";
            case "Jam":
                return "JamTargetText";
            case "FoodChipBrown":
                return "CoffeeBeanTargetText";
            default:
                return "PicnicBasketTargetText";
        }
    }

    public void OnCloseClick()
    {
        // Returns to whatever page was shown before this one.
        MonoService<UIAssistant>.Instance.ShowPreviousPage();
    }

}
