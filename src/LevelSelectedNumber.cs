/*
 * A TextMeshPro label whose assigned text is kept as a pattern; the shown text replaces "{0}" with
 * the selected level number, only while the profile service exists and the language is English,
 * and is blank otherwise.
 */
using SharedCore;
using I2.Loc;
using UnityEngine;

public class LevelSelectedNumber : TMPro.TextMeshProUGUI
{
    Localize _localize;

    public override string text
    {
        get
        {
            return base.text;
        }
        set
        {
            paternLine = value;
            UpdateLabel();
        }
    }

    string paternLine = string.Empty;

    protected override void Awake()
    {
        base.Awake();
        if (!_localize)
        {
            _localize = GetComponent<Localize>();
            _localize.AlwaysForceLocalize = false;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateLabel();
    }

    void UpdateLabel()
    {
        // Example: pattern "Level {0}" with selected level 12 shows "Level 12".
        if (MonoService<ProfileAssistant>.HasInstance() && TBLocalizationAssistant.IsEnglish)
            base.text = paternLine.Replace("{0}", MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevel.ToString());
        else
            base.text = string.Empty;
    }
}
