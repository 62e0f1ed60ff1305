/*
 * Runs one map factory through its life: the intact intro view, a rewards preview popup on tap,
 * destruction, the garden that replaces it, and the granting of its rewards. Several methods
 * return Task objects that a caller chains into a sequence. ShowRewardsPopupTask and
 * DestroyFactoryTask finish only when a callback sets a captured ReferenceValue flag. OnDestroyed
 * is the shared hand-off: DestroyFactoryTask installs it, and ShowDestroyedView or
 * AnimationFlagFinished calls it once and clears it. The coin created in AnimationShowGarden is
 * where the gold flight in GrantRewardTask starts, and it is destroyed when that flight ends or
 * when the map raises its last-coin event.
 */
using System;
using System.Collections.Generic;
using SharedCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HappyMonsterFactory : MonoBehaviour
{
    public FactoryColor Color;
    /// <summary>
    /// Written into StarCounter's text in Awake and passed to the preview popup along with Rewards.
    /// </summary>
    public int StarsThreshold;
    public TextMeshPro StarCounter;
    public Animator FactoryRootAnimator;

    /// <summary>
    /// Real-time moment before which clicks are ignored; OnClick moves it
    /// _previewPopupTimeoutDuration seconds ahead of the current time.
    /// </summary>
    float _previewPopupTimeout;
    float _previewPopupTimeoutDuration = 0.3f;
    /// <summary>
    /// While negative, GrantRewardTask spaces coins by total fly time divided by the amount; a
    /// value of zero or more replaces that per-coin interval.
    /// </summary>
    public float goldFlightInterval = -1f;

    /// <summary>
    /// One-shot callback: ShowDestroyedView and AnimationFlagFinished call it and then set it to
    /// null, so each assignment fires at most once.
    /// </summary>
    public Action OnDestroyed;

    bool _isDestroyed;
    public bool IsDestroyed
    {
        get { return _isDestroyed; }
        private set { _isDestroyed = value; }
    }
    public List<HappyMonsterFactoryReward> Rewards;
    /// <summary>
    /// Coin object created by AnimationShowGarden under RewardNode; its transform is the start
    /// point of the gold flight.
    /// </summary>
    GameObject _coinReward;
    public Transform RewardNode;
    public Transform GardenTransform;
    Animator _gardenAnimator;
    ObjectMove _objectMove;
    ObjectRotate _objectRotate;
    Collider _collider;

    [Header("Procedural Animation Factory Nodes")]
    public GameObject TB_HMC_Factory_Main;
    public GameObject TB_HMC_Factory_Sign;
    public GameObject TB_HMC_Factory_Stack_R;
    public GameObject TB_HMC_Factory_Stack_L;
    public GameObject TB_HMC_Factory_Stack_R_Damaged;
    public GameObject TB_HMC_Factory_Stack_L_Damaged;
    public GameObject BasePad;
    
    [Header("Effects")]
    [Space(10)]
    public GameObject FactorySmoke;

    public GameObject FactoryDestroyFX;

    public GameObject FX_SmokeLPuffDamaged;
    public GameObject FX_SmokeRPuffDamaged;

    /// <summary>
    /// Caches components from the root animator's object, so FactoryRootAnimator and StarCounter
    /// must be assigned. GardenTransform may be absent, which leaves _gardenAnimator null and makes
    /// AnimationShowGarden skip the flag animation.
    /// </summary>
    void Awake()
    {
        _collider = GetComponent<Collider>();
        _objectMove = FactoryRootAnimator.gameObject.GetComponent<ObjectMove>();
        _objectRotate = FactoryRootAnimator.gameObject.GetComponent<ObjectRotate>();
        StarCounter.text = StarsThreshold.ToString();
        if(GardenTransform)
        {
            _gardenAnimator = GardenTransform.gameObject.GetComponent<Animator>();
        }
    }

    void Update()
    {            
    }

    void OnEnable()
    {
        // Each subscription is removed again in OnDisable, so a disabled factory stops reacting to
        // these map events.
        Messenger.AddListener<HappyMonsterFactory>(RegionProgressView.FactoryDestroyEvent, OnFactoryDestroyed);
        Messenger.AddListener(MapScreen.OnLastCoinFlown, RemoveCoin);
    }

    /// <summary>
    /// This is called when the behaviour becomes disabled or inactive.
    /// </summary>
    void OnDisable()
    {
        Messenger.RemoveListener<HappyMonsterFactory>(RegionProgressView.FactoryDestroyEvent, OnFactoryDestroyed);
        Messenger.RemoveListener(MapScreen.OnLastCoinFlown, RemoveCoin);
        // Reset Animation Stacks
        AnimationDestorFXOff();
        AnimationSmokeLPuffDamagedOff();
        AnimationSmokeRPuffDamagedOff();
    }

    void OnFactoryDestroyed(HappyMonsterFactory factory)
    {
        if (factory == this)
        {
        }
    }

    /// <summary>
    /// Puts the factory back in its intact state: clears IsDestroyed, re-enables rotation, movement
    /// and the collider, shows the undamaged parts and hides the garden. The Intro trigger fires
    /// only when isPlayAnim is true; otherwise the intact view appears without animating.
    /// </summary>
    public void PlayIntroAnimation(bool isPlayAnim)
    {
        gameObject.SetActive(true);
        IsDestroyed = false;
        if (_objectRotate)
        {
            _objectRotate.isUpdateRotateEnabled = true;
        }
        if (_objectMove)
        {
            _objectMove.enabled = true;
        }
        if (_collider)
        {
            _collider.enabled = true;
        }

        IntroAnimationEnableChilds();
        FactorySmoke.SetActive(true);
        GardenTransform.gameObject.SetActive(false);
        BasePad.SetActive(true);
       
        StarCounter.gameObject.SetActive(true);
        FactoryRootAnimator.gameObject.SetActive(true);

        if (isPlayAnim)
        {
            FactoryRootAnimator.SetTrigger("Intro");
        }
    }

    public void OnClick()
    {
        // Debounce: with the 0.3 s duration, a click at 10.0 s sets the timeout to 10.3 s, so a
        // second click at 10.2 s is ignored.
        if (_previewPopupTimeout < Time.realtimeSinceStartup)
        {
            // Clicks count only when there is no map camera or the camera is at region zoom. The
            // timeout is armed even for a destroyed factory, but the popup opens only for an
            // intact one.
            if (!MapCamera.main ||
                MapCamera.main.bAtRegionZoomLevel)
            {
                _previewPopupTimeout = Time.realtimeSinceStartup + _previewPopupTimeoutDuration;
                if (!IsDestroyed)
                {
                    ShowRewardsPreviewPopup();
                }
            }
        }
    }

    void ShowRewardsPreviewPopup()
    {
        MonoService<UIAssistant>.Instance.ShowPage("FactoryRewardsPreviewPopup", false, true, Rewards, StarsThreshold);
    }

    public void ShowRewardsPopup(Action OnClosed)
    {
        MonoService<UIAssistant>.Instance.ShowPage("FactoryRewardsPopup", false, true, Rewards, OnClosed);
    }

    /// <summary>
    /// The task completes once its check sees isClosed true, which happens when the popup calls the
    /// OnClosed callback passed in at start.
    /// </summary>
    public Task ShowRewardsPopupTask()
    {
        ReferenceValue<bool> isClosed = new ReferenceValue<bool>(false);

        Task task = new Task("ShowRewardsPopup", (t, dt) => isClosed.Value == true, lockInput: true, recentTask: true);

        task.onStart += t => ShowRewardsPopup(
            OnClosed: () => isClosed.Value = true
        );

        return task;
    }

    /// <summary>
    /// Turning the collider off stops OnClick popups on the destroyed site; the collider is fetched
    /// again if the cached reference is missing.
    /// </summary>
    void ShowGarden()
    {
        if (!_collider)
        {
            _collider = GetComponent<Collider>();
        }
        _collider.enabled = false;
        GardenTransform.gameObject.SetActive(true);
        BasePad.SetActive(false);
    }

    /// <summary>
    /// Goes straight to the destroyed state with no animation: the factory model is hidden, the
    /// garden is shown, and any pending OnDestroyed fires.
    /// </summary>
    public void ShowDestroyedView()
    {
        FactorySmoke.SetActive(false);
        FactoryRootAnimator.gameObject.SetActive(false);
        ShowGarden();
        IsDestroyed = true;
        if (null != OnDestroyed)
        {
            OnDestroyed();
            OnDestroyed = null;
        }
    }

    /// <summary>
    /// Hides the star counter, the smoke and all six part objects.
    /// </summary>
    public void AnimationHideFactory()
    {
        StarCounter.gameObject.SetActive(false);
        FactorySmoke.SetActive(false);
        AnimationHideAll();
    }

    /// <summary>
    /// If the garden animator has a PlayFlagIntro trigger, AnimationFlagFinished runs 3 s later
    /// through Invoke by name; otherwise it runs at once, so OnDestroyed fires in both cases.
    /// </summary>
    public void AnimationShowGarden()
    {
        ShowGarden();
        if (_gardenAnimator && _gardenAnimator.HasTrigger("PlayFlagIntro"))
        {
            _gardenAnimator.SetTrigger("PlayFlagIntro");
            Invoke("AnimationFlagFinished",  3f);
        }
        else
        {
            AnimationFlagFinished();
        }

        // The coin is created only when none exists; after RemoveCoin destroys it, Unity's null
        // comparison lets a later call create a fresh one.
        if (null == _coinReward)
        {
            // Falls back to the factory's own transform when RewardNode is unassigned.
            Transform parent = RewardNode != null ? RewardNode : transform;
            _coinReward = MonoService<ContentAssistant>.Instance.GetItem(ResourceCategory.Map, "HMCFactoryCoin", parent);
            _coinReward.transform.localPosition = Vector3.zero;
        }
    }

    public void AnimationFinished()
    {
        FactoryRootAnimator.gameObject.SetActive(false);
    }

    public void AnimationFlagFinished()
    {
        IsDestroyed = true;
        if (null != OnDestroyed)
        {
            OnDestroyed();
            OnDestroyed = null;
        }
    }

    void RemoveCoin()
    {
        if (_coinReward)
        {
            GameObject.Destroy(_coinReward);
        }
    }

    /// <summary>
    /// Adds one step to the sequence through also for each hard-currency or lives reward. A booster
    /// adds only a named step. If Rewards is null, the sequence gets a single NoRewards step and no
    /// analytics monitor is registered.
    /// </summary>
    public Task GrantRewardTask()
    {
        Task sequence = new Task("GrantReward", lockInput: false, recentTask: true, autoDeactivateOnFinished: true);

        if (Rewards == null)
        {
            sequence.then("NoRewards", true);

            return sequence;
        }

        MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<HMCRewardClaimedEvent>(Rewards, (int)Color);

        foreach (var rew in Rewards)
        {
            var reward = rew;
            switch (reward.Type)
            {
                case RewardType.HardCurrency:
                {
                        sequence.also("CoinRewardSequencer",
                            (t, dt) =>
                            {
                                // Per-coin delay is the total fly time divided by the amount, with
                                // zero counted as one so there is no division by zero: a 2 s total
                                // and 10 coins gives 0.2 s per coin.
                                float delay = MapTiming.Instance.HMC_GoldTotalFlyTime / (reward.Amount == 0 ? 1 : reward.Amount);

                                // The flight starts from _coinReward, so AnimationShowGarden must
                                // have created the coin before this step runs.
                                Task moveCoinsSeq = MapScreen.Instance.FlyGoldTask(
                                    _coinReward.transform,
                                    reward.Amount,
                                    MapTiming.Instance.HMC_GoldTotalFlyTime,
                                    goldFlightInterval < 0 ? delay : goldFlightInterval
                                );
                                // Removes the coin object after every coin in the flight has
                                // finished.
                                moveCoinsSeq.onFinishAll += t2 => RemoveCoin();

                                // Adds the flight task to the same sequence from inside the
                                // running step; the step itself returns true at once.
                                sequence.also(moveCoinsSeq);

                                return true;
                            },
                            lockInput: true
                        );
                    break;
                }

                case RewardType.Booster:
                {
                    // A booster adds only a named step with no action of its own here.
                    sequence.also(reward.Type.ToString(), lockInput: false, recentTask: true);
                    break;
                }

                case RewardType.Lifes:
                {
                        sequence.also(reward.Type.ToString(), 
                            (t, dt) =>
                            {
                                // Adds the reward to the profile's life value and clamps it to the
                                // range 0 to lifes_limit: 3 lives plus 5 with a limit of 5 stores
                                // 5.
                                int lifes = MonoService<ProfileAssistant>.Instance.LocalProfile["life"] + reward.Amount;
                                lifes = Mathf.Clamp(lifes, 0, MonoService<ProjectParameters>.Instance.lifes_limit);
                                MonoService<ProfileAssistant>.Instance.LocalProfile["life"] = lifes;

                                return true;
                            },
                            lockInput: true
                        );

                        break;
                }

                // Any other reward type adds no step.
                default:
                {
                    break;
                }
            }
        }

        return sequence;
    }

    /// <summary>
    /// At start it turns off rotation updates and movement so they cannot fight the turn. It then
    /// rotates Y back to BeginRotation.y over HMC_RotateToFacePlayer, so both components must be
    /// present.
    /// </summary>
    public Task FaceFactoryToPlayerTask()
    {
        Task task = new Task("FaceFactoryToPlayer", lockInput: false, recentTask: true, autoDeactivateOnFinished: true);

        task.onStart += t =>
        {
            _objectRotate.isUpdateRotateEnabled = false;
            _objectMove.enabled = false;
        };

        task.then(new RotateToFaceY(_objectRotate.transform, _objectRotate.BeginRotation.y, MapTiming.Instance.HMC_RotateToFacePlayer), true);

        return task;
    }

    /// <summary>
    /// Sets IsDestroyed at once, before any animation finishes, and leaves the visual change to the
    /// animator's Destroyed bool.
    /// </summary>
    public void DestroyFactory()
    {
        IsDestroyed = true;
        FactorySmoke.SetActive(false);
        if (FactoryRootAnimator)
        {
            FactoryRootAnimator.SetBool("Destroyed" , true);
        }
    }

    /// <summary>
    /// Completes only when OnDestroyed fires, from ShowDestroyedView or AnimationFlagFinished. The
    /// handler is installed before DestroyFactory runs so it is already in place when either of
    /// those calls it.
    /// </summary>
    public Task DestroyFactoryTask()
    {
        ReferenceValue<bool> isDestroyed = new ReferenceValue<bool>(false);

        Task task = new Task("DestroyFactory", (t, dt) => isDestroyed.Value, lockInput: true, recentTask: true);

        task.onStart += t =>
        {
            OnDestroyed = () => isDestroyed.Value = true;
            DestroyFactory();
        };

        return task;
    }

    /// <summary>
    /// Public toggles for single parts, used by IntroAnimationEnableChilds and AnimationHideAll
    /// below.
    /// </summary>
    public void Enable_TB_HMC_Factory_Main()
    {
        TB_HMC_Factory_Main.SetActive(true);
    }

    public void Enable_TB_HMC_Factory_Sign()
    {
        TB_HMC_Factory_Sign.SetActive(true);
    }

    public void Enable_TB_HMC_Factory_Stack_R()
    {
        TB_HMC_Factory_Stack_R.SetActive(true);
    }

    public void EnableT_TB_HMC_Factory_Stack_L()
    {
        TB_HMC_Factory_Stack_L.SetActive(true);
    }

    public void Enable_TB_HMC_Factory_Stack_R_Damaged()
    {
        TB_HMC_Factory_Stack_R_Damaged.SetActive(true);
    }

    public void Enable_TB_HMC_Factory_Stack_L_Damaged()
    {
        TB_HMC_Factory_Stack_L_Damaged.SetActive(true);
    }

    public void Disable_TB_HMC_Factory_Main()
    {
        TB_HMC_Factory_Main.SetActive(false);
    }

    public void Disable_TB_HMC_Factory_Sign()
    {
        TB_HMC_Factory_Sign.SetActive(false);
    }

    public void Disable_TB_HMC_Factory_Stack_R()
    {
        TB_HMC_Factory_Stack_R.SetActive(false);
    }

    public void Disable_TB_HMC_Factory_Stack_L()
    {
        TB_HMC_Factory_Stack_L.SetActive(false);
    }

    public void Disable_TB_HMC_Factory_Stack_R_Damaged()
    {
        TB_HMC_Factory_Stack_R_Damaged.SetActive(false);
    }

    public void Disable_TB_HMC_Factory_Stack_L_Damaged()
    {
        TB_HMC_Factory_Stack_L_Damaged.SetActive(false);
    }

    /// <summary>
    /// Intact layout: main, sign and both stacks on, both damaged stacks off.
    /// </summary>
    public void IntroAnimationEnableChilds()
    {
        Enable_TB_HMC_Factory_Main();
        Enable_TB_HMC_Factory_Sign();
        Enable_TB_HMC_Factory_Stack_R();
        EnableT_TB_HMC_Factory_Stack_L();
        Disable_TB_HMC_Factory_Stack_R_Damaged();
        Disable_TB_HMC_Factory_Stack_L_Damaged();
    }

    /// <summary>
    /// Turns off all six part objects, damaged and undamaged.
    /// </summary>
    public void AnimationHideAll()
    {
        Disable_TB_HMC_Factory_Stack_L_Damaged();
        Disable_TB_HMC_Factory_Stack_R_Damaged();
        Disable_TB_HMC_Factory_Stack_L();
        Disable_TB_HMC_Factory_Stack_R();
        Disable_TB_HMC_Factory_Sign();
        Disable_TB_HMC_Factory_Main();
    }

    /// <summary>
    /// These effect toggles log an error instead of throwing when their object is unassigned.
    /// </summary>
    public void AnimationDestorFXOn()
    {
        if (FactoryDestroyFX)
        {
         FactoryDestroyFX.SetActive(true);
        } 
        else
        {
            Debug.LogError("AnimationDestorFXOn Missing FactoryDestroyFX");
        }
    }

    public void AnimationDestorFXOff()
    {
        if (FactoryDestroyFX)
        {
            FactoryDestroyFX.SetActive(false);
        }
        else
        {
            Debug.LogError("AnimationDestorFXOff Missing FactoryDestroyFX");
        }
    }

    public void AnimationSmokeLPuffDamaged()
    {
        if (FX_SmokeLPuffDamaged)
        {
         FX_SmokeLPuffDamaged.SetActive(true);
        }
        else
        {
            Debug.LogError("AnimationDestorFXOn Missing FactoryDestroyFX");
        }
    }

    public void AnimationSmokeLPuffDamagedOff()
    {
        if (FX_SmokeLPuffDamaged)
        {
         FX_SmokeLPuffDamaged.SetActive(false);
        }
        else
        {
            Debug.LogError("AnimationDestorFXOn Missing FactoryDestroyFX");
        }
    }

    public void AnimationSmokeRPuffDamaged()
    {
        if (FX_SmokeRPuffDamaged)
        {
         FX_SmokeRPuffDamaged.SetActive(true);
        }
        else
        {
            Debug.LogError("AnimationDestorFXOff Missing FactoryDestroyFX");
        }
    }

    public void AnimationSmokeRPuffDamagedOff()
    {
        if (FX_SmokeRPuffDamaged)
        {
         FX_SmokeRPuffDamaged.SetActive(false);
        }
        else
        {
            Debug.LogError("AnimationDestorFXOff Missing FactoryDestroyFX");
        }
    }

    /// <summary>
    /// Shakes the map camera with a fixed strength of 1.5 and the given power on all three axes;
    /// the per-axis length is fixed.
    /// </summary>
    public void Do_HMC_Explode_Camera_Shake(float power)
    {
        TouchCamera.main.MapCameraShake(
                strength: 1.5f, 
                power: (power ) * Vector3.one,    
                length : new Vector3(4.1434f, 5.234f, 2.653f)
            ); 
    }
}
