/*
 * Gives a chip a bonus score that is shown by flying a copy of its TargetToFly visual to the field
 * info bar. The handler is subscribed in OnRetrieve and unsubscribed in OnRecycle, so only chips
 * that are currently in use react to Board.OnChipReplace. Both a replace of its own chip and the
 * start of a crush trigger FlyToImpact.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public class BonusScoreAttribute : ChipAttribute
{
    public GameObject TargetToFly;
    public int BonusScore = 1000;

    public string LayerName = "Foreground";

    public override void OnRecycle()
    {
        base.OnRecycle();
        // FlyToImpact hid the original, so a pooled chip has to show it again before the chip is
        // reused.
        TargetToFly.SetActive(true);
        Messenger.RemoveListener<Chip>(Board.OnChipReplace, OnReplace);
    }

    public override void OnRetrieve()
    {
        base.OnRetrieve();
        Messenger.AddListener<Chip>(Board.OnChipReplace, OnReplace);
    }

    void OnReplace(Chip target)
    {
        // The broadcast reaches every live attribute, so this check keeps the flight limited to
        // the chip being replaced.
        if (target == Self)
            FlyToImpact();
    }

    public override bool ImplementsCrushStart
    {
        get { return true; }
    }

    void FlyToImpact()
    {
        // The flight uses a copy, so the original can be hidden at once and brought back on
        // recycle.
        GameObject go = Instantiate(TargetToFly);
        go.transform.position = TargetToFly.transform.position;
        go.AddComponent<VisualCloneChip>();

        SpriteRenderer[] renderers = go.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer r in renderers)
        {
            // The copy's sprites move to LayerName so they draw on that sorting layer while
            // flying.
            r.sortingLayerName = LayerName;
        }

        FieldInfoBarController.Instance.ChipBonusCallout.FlyToImpact(go, BonusScore);

        TargetToFly.SetActive(false);
    }
    
    public override IEnumerator CrushStart(bool crushedByMatch = false)
    {
        FlyToImpact();
        yield return 0;
    }
}
