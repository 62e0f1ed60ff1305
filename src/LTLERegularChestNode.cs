/*
 * Chest node for the limited-time level event. It is complete once the event progression reaches
 * the region's level count. It opens through a chain that saves the postponed state, animates,
 * runs the reward flow, writes its ChestOffset as the profile's chest progression and, for a
 * non-final chest, walks the avatar on to the next node. Taps show a reward preview.
 */
using SharedCore;

public class LTLERegularChestNode : EventChestNode
{
    private bool IsMoveNextSceduled = false;

    protected override void Awake()
    {
        base.Awake(); // Chest visuals refresh
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Reset on each enable, so a later opening can schedule the avatar move again.
        IsMoveNextSceduled = false;
    }

    public override void OnClick()
    {
        if (!MapAssistant.Camera.DisableAllInput && !_isChestCompleteAndOpen)
        {
            LTEventRewardPreview.Show(chestReward);
        }
    }

    public override bool IsComplete()
    {
        // Compares against the EventRegionsAssistant's level count; the result is false without
        // the event service or that assistant.
        if (MonoService<LimitedTimeEventAssistant>.Instance)
        {
            var progression = MonoService<LimitedTimeEventAssistant>.Instance.GetProgressionForEvent(EventId, LimitedTimeEventAssistant.EventType.LTLE);
            var eventRegionsAssistant = RegionsAssistant.Instance as EventRegionsAssistant;

            if (eventRegionsAssistant)
            {
                return progression.MaxCompletedLevel() >= eventRegionsAssistant.LevelsForEventRegion;
            }
        }

        return false;
    }

    public override Task PlayerMovedOnThisButtonTask()
    {
        // Reached before it is complete (the perfect chest, right after the regular one opened), the chest stays shut.
        if (!IsComplete())
        {
            return base.PlayerMovedOnThisButtonTask();
        }

        SaveStateThatUserShouldGetTheReward();

        var task = new Task("PlayerMovedOnThisChestButton", lockInput: false, recentTask: true, autoDeactivateOnFinished: true);

        task.onStart += delegate (Task t)
        {
            Animator.SetBool("IsOpen", true);
            onArriveEvent.Invoke();
        };

        task.then("OpenChestAndWait", new BlockWhile(delegate { return !_isChestCompleteAndOpen; }), true);

        // Broadcast while the chain is built, so the region assistant registers monitors for
        // complete chests before any step runs.
        Messenger.Broadcast(EventRegionsAssistant.OnRegisterRewardEventMonitors);

        task.then(DoRewardEarnedFlow());

        task.then("SetChestsProgressionForEvent",
            delegate (Task t, double dt)
            {
                // Written after the reward flow, so RegionOffset shifts node ids only once the
                // reward screen has closed.
                MonoService<BackendService>.Instance.LocalProfile.SetChestsProgressionForEvent(EventId, ChestOffset);

                return true;
            });

        task.then(MoveAvatarToNextNodeIfNeed());

        task.then(RefreshAllTask()); // fast fix to prevent Map Freeze Up

        return task;
    }

    public override void SelfRecover()
    {
        // Called by RecoverReward and region init to write the same progression for a chest found
        // complete.
        MonoService<BackendService>.Instance.LocalProfile.SetChestsProgressionForEvent(EventId, ChestOffset);
    }

    private Task MoveAvatarToNextNodeIfNeed()
    {
        var task = new Task("MoveAvatarToNextNodeIfNeed", lockInput: false, recentTask: true, autoDeactivateOnFinished: true);

        // The final chest has no node after it.
        if (!IsMoveNextSceduled && !IsFinalPerfectChest)
        {
            // Set while the chain is built, so a second call before the next OnEnable returns an
            // empty task.
            IsMoveNextSceduled = true;

            task.then("ScheduleMoveAvatar",
                    delegate (Task t, double dt)
                    {
                        MapAssistant.Camera.StartFollowing(MapAvatarsAssistant.Instance.PlayerAvatar.transform);
                        // The move runs as a child of this step. When all steps finish, camera
                        // following stops and map input is enabled again.
                        t.now(MapAvatarsAssistant.Instance.MoveAvatarTask());

                        return true;
                    })
                .onFinishAll +=
                delegate (Task t)
                {
                    MapAssistant.Camera.StopFollowing();

                    MapCamera.main.DisableAllInput = false;
                };
        }

        return task;
    }
}
