/*
 * Builds the scripted map sequence for destroying a factory. It waits until the map is ready, then
 * moves the camera to the factory, turns the factory, shoots it and destroys it. After that it
 * shows popups, grants rewards and returns the camera to the player. Play chains the factory's own
 * tasks into one sequence, and ShowReplayLevelsPopupTask is added only for one profile level.
 */
using System;
using SharedCore;
using UnityEngine;

public class HappyMosterFactoryMapScenario : MonoService<HappyMosterFactoryMapScenario>
{
    /// <summary>
    /// The task finishes when the popup calls OnClose; the chained step after it then hides the
    /// page.
    /// </summary>
    public Task ShowReplayLevelsPopupTask()
    {
        ReferenceValue<bool> ReplayLevelsPopupClosed = new ReferenceValue<bool>(false);

        Action OnClose = () =>
        {
            ReplayLevelsPopupClosed.Value = true;
        };

        Task task = new Task("ShowReplayLevels",
            (t, dt) => ReplayLevelsPopupClosed.Value,
            lockInput: true,
            recentTask: true
        );
        task.onStart += t =>
        {
            // OnClose goes to the page inside the context object array, and the page is expected
            // to call it when it closes.
            MonoService<UIAssistant>.Instance.ShowPage("ReplayLevelsPopup", 
            queued: false,
            temporarilyReplaceCurrent: true,
            context: new object[] { OnClose });
        };
        task.then("HideReplayLevelsPopup", (t, dt) =>
        {
            MonoService<UIAssistant>.Instance.HidePage("ReplayLevelsPopup", unqueue: false);

            return true;
        }
        , true
        );

        return task;
    }

    public Task Play()
    {
        Task seq = new Task("DestroyFactory", lockInput: false, recentTask: true, autoDeactivateOnFinished: true);

        // wait for the region progress view to finish animating if it's active
        seq.then("WaitForRegionProgressActive", (ActionBase)new BlockWhile(() => RegionProgressView.Instance != null && RegionProgressView.Instance.Animating || RegionsAssistant.CameraRegion == null || !RegionsAssistant.CameraRegion.gameObject.activeInHierarchy));

        // The factory is chosen here, while the sequence is built, and not when the wait step
        // ends, so CameraRegion must already be non-null at this point.
        HappyMonsterFactory nextFactory = RegionsAssistant.CameraRegion.GetFactoryToDestroy();
        // With no factory to destroy, the returned sequence holds only the wait step.
        if (nextFactory)
        {
            // All later steps are chained on subSeq, under the input-lock wrapper.
            var subSeq = seq.then("LockedInput", (ActionBase)new LockWrapper("DisableInput"));

            subSeq.recent();

            subSeq.then(MapCamera.main.SmoothTranslateTask(nextFactory.transform, 1f));

            subSeq.then(nextFactory.FaceFactoryToPlayerTask());

            subSeq.then("ShootFactory[TODO:REPLACECOROUTINE]", new CoroutineTaskAdapter(
                RegionProgressView.Instance.starFactoryAttackAnimation,
                coroutine: RegionProgressView.Instance.starFactoryAttackAnimation.ShootFactory(nextFactory.transform)
            )
            );

            // Waits until the factory fires OnDestroyed, after its destroy animation or destroyed
            // view.
            subSeq.then(nextFactory.DestroyFactoryTask());

            subSeq.then("ShowMapScreenTopBar",
                (t, dt) =>
                {
                    MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar");

                    return true;
                },
                true
        );

            // delay to show that factory is destroyed
            subSeq.then(new BlockForSeconds(MapTiming.Instance.HMC_ShowRewardsPopup));

            // Waits for the rewards popup to close before pausing and granting rewards.
            subSeq.then(nextFactory.ShowRewardsPopupTask());

            subSeq.then(new BlockForSeconds(MapTiming.Instance.HMC_PauseBeforeDoReward));

            // Coins fly from the coin object that AnimationShowGarden created on the factory.
            subSeq.then(nextFactory.GrantRewardTask());

            subSeq.then(new BlockForSeconds(MapTiming.Instance.HMC_ShowOrsonFactoryDestructionPopup));

            subSeq.then("ShowOrsonTalkingHead",
                (t, dt) =>
                {
                    MonoService<UIAssistant>.Instance.ShowPage("OrsonTalkingHeadCenter", false, true, "Orson_Taunt01");

                    return true;
                }
                , true
            );

            subSeq.then(new BlockForSeconds(MapTiming.Instance.HMC_HideOrsonFactoryDestructionPopup));

            // The replay-levels steps are added only if the profile's MaxLevel equals 11 when Play
            // builds the sequence.
            if (MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel == 11)
            {
                subSeq.then(new BlockForSeconds(MapTiming.Instance.HMC_PauseBeforeShowReplayLevelsPopup));

                subSeq.then(ShowReplayLevelsPopupTask());

                // Returns the camera to the player avatar before showing the map. The shared steps
                // below pause and move the camera to the avatar again.
                subSeq.then(MapCamera.main.SmoothTranslateTask(MapAvatarsAssistant.Instance.PlayerAvatar.transform, 1f));

                subSeq.then("ShowMap[FixMe?]",
                    (t, dt) =>
                    {
                        MonoService<UIAssistant>.Instance.ShowMap();

                        return true;
                    }
                    , true
                );
            }

            // delay to show state added
            subSeq.then(new BlockForSeconds(MapTiming.Instance.HMC_PauseBeforeMoveCameraBack));

            // move camera back to player avatar
            subSeq.then(MapCamera.main.SmoothTranslateTask(MapAvatarsAssistant.Instance.PlayerAvatar.transform, 1f));
        }

        return seq;
    }
}
