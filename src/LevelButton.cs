using System.Collections.Generic;
using SharedCore;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A level node on the map. Region numbers it (InitializeLevelButton); it shows the stars won on it
/// and whether it is still locked, opens the level dialog when clicked (tag "LevelButton", clicked
/// through MapCamera) and gives the map's task chains the steps for the avatar leaving and
/// reaching it.
/// </summary>
public class LevelButton : MonoBehaviour
{
    private static readonly List<LevelButton> All = new List<LevelButton>();

    /// <summary>True from OpenLevelDialog until the level's data is there and the dialog shows.</summary>
    public static bool OpeningLevelDialogue;

    public UnityEvent onArriveEvent = new UnityEvent();
    /// <summary>Clicks go through even while map input is locked or the level is not clickable.</summary>
    public bool ForceAllowClick;
    /// <summary>The next OpenLevelDialog selects the level without showing the dialog.</summary>
    public bool HideLevelSelectedPopup;

    /// <summary>Star marks, the first ones shown for the stars won on the level.</summary>
    public GameObject[] Stars = new GameObject[0];
    /// <summary>Shown while the level cannot be played yet.</summary>
    public GameObject LockedView;

    protected int _level;
    [HideInInspector]
    public int _region;

    public int Level_id
    {
        get { return _level; }
    }

    protected virtual void Awake()
    {
        All.Add(this);
    }

    protected virtual void Start()
    {
        RefreshView();
    }

    protected virtual void OnEnable()
    {
        RefreshView();
    }

    protected virtual void OnDestroy()
    {
        All.Remove(this);
    }

    public void InitializeLevelButton(int levelId, int regionId)
    {
        _level = levelId;
        _region = regionId;
        RefreshView();
    }

    protected virtual bool IsLocked()
    {
        return RegionsAssistant.Instance && !RegionsAssistant.Instance.IsClickable(Level_id);
    }

    void RefreshView()
    {
        if (!MonoService<ProfileAssistant>.HasInstance() || MonoService<ProfileAssistant>.Instance.LocalProfile == null)
            return;
        PlayerProfile.LevelCounts counts;
        int stars = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath.Data.TryGetValue(Level_id, out counts) ? counts.Stars : 0;
        for (int i = 0; i < Stars.Length; i++)
        {
            if (Stars[i])
                Stars[i].SetActive(i < stars);
        }
        if (LockedView)
        {
            LockedView.SetActive(IsLocked());
        }
    }

    public virtual void OnClick()
    {
        if (!ForceAllowClick && ((MapAssistant.Camera && MapAssistant.Camera.DisableAllInput) || IsLocked()))
            return;
        OpenLevelDialog(false);
    }

    /// <summary>
    /// Selects this level (and its path) in the profile, makes it the recently active level and
    /// shows the level dialog once the level's data is loaded; with focusCamera the map camera
    /// first centres on the node.
    /// </summary>
    public virtual void OpenLevelDialog(bool focusCamera)
    {
        var profile = MonoService<ProfileAssistant>.Instance.LocalProfile;
        profile.SelectedLevel = Level_id;
        profile.SelectedLevelType = this is ChallengeLevelButton ? LevelPathType.ChallengePath : LevelPathType.MainPath;
        if (this is ChallengeLevelButton)
        {
            ChallengePaths.RecentPlayedChallenge = GetComponentInParent<ChallengePaths>();
        }
        if (RegionsAssistant.Instance)
        {
            RegionsAssistant.Instance.RecentlyActiveLevel = this;
        }
        if (focusCamera && MapAssistant.Camera)
        {
            MapAssistant.Camera.ClampToTarget(transform);
        }

        OpeningLevelDialogue = true;
        Level.OnLevelSelected(Level_id, () =>
        {
            OpeningLevelDialogue = false;
            if (!HideLevelSelectedPopup)
            {
                MonoService<UIAssistant>.Instance.ShowPage("LevelSelectedPopup");
            }
            HideLevelSelectedPopup = false;
        });
    }

    /// <summary>The avatar reached this node: onArriveEvent fires and AvatarArrived is broadcast.</summary>
    public virtual Task PlayerMovedOnThisButtonTask()
    {
        var task = new Task("PlayerMovedOnThisButton", (t, dt) => true, true);
        task.onStart += t =>
        {
            RefreshView();
            onArriveEvent.Invoke();
            Messenger.Broadcast(MapAvatarsAssistant.AvatarArrived);
        };
        return task;
    }

    /// <summary>The avatar leaves this node: it shows its new state (the stars just won).</summary>
    public Task PlayerMovedOffThisButtonTask()
    {
        var task = new Task("PlayerMovedOffThisButton", (t, dt) => true, true);
        task.onStart += t => RefreshView();
        return task;
    }

    /// <summary>Brings every level node and the HUD counters up to date with the profile.</summary>
    public Task RefreshAllTask()
    {
        return new Task("RefreshAll", (t, dt) =>
        {
            foreach (var button in All.ToArray())
            {
                if (button)
                    button.RefreshView();
            }
            ItemCounter.RefreshAll();
            return true;
        }, true);
    }
}
