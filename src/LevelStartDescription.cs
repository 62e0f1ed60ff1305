/*
 * Runs the pre-level boost page: on enable it spawns a character-specific boost prefab from
 * Resources, and when the player taps (if IsClicksForProceedEnabled) or presses Go it broadcasts
 * the press and moves to the board transition. ShowBoostScreen is the static entry that opens this
 * page when any boost is unlocked, optionally waiting for the page's animation before playing the
 * level's "Boost" scenarios. DoPreBoardTransition swaps to the empty field page, positions the
 * board and broadcasts the pre-board and board transition messages with the active level's
 * character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Prime31;
using SharedCore;
using Boosts;
using UnityEngine;
using UnityEngine.UI;

public class LevelStartDescription : MonoBehaviour
{
  [Obsolete()]
  [HideInInspector]
  public Text TargetDescription;

  [Obsolete()]
  [HideInInspector]
  private float _waitBeforeAutoProceedSeconds;

  [Obsolete()]
  [HideInInspector]
  public float WaitBeforeAutoProceedSeconds;
  private Coroutine _waitCoro;
  /// <summary>
  /// Latches after the first Go so repeated taps or clicks within one showing trigger only one
  /// transition; reset on enable.
  /// </summary>
  private bool _isClicked;

  public bool IsClicksForProceedEnabled;

  public Animation[] ChildAnimations;

  public static String OnBoostsValueChanged = "OnBoostsValueChanged";

  public GameObject CurrentBoostsGO;

  void OnEnable()
  {
    _isClicked = false;
    
    SpawnBoostPrefab();
  }
  
  private TBCharacter.ECharacter _cachedCharacter;

  public void SpawnBoostPrefab()
  {
    // Keeps the existing prefab when it was spawned for the same character, so re-enabling for
    // that character reuses it.
    if (CurrentBoostsGO != null && Board.Active != null && _cachedCharacter == Board.Active.Level.Character)
      return;

    if (CurrentBoostsGO != null)
    {
      Destroy(CurrentBoostsGO);
    }

    // The old prefab is already destroyed here, so with no active level the page stays without
    // boosts.
    if(Board.Active == null || Board.Active.Level == null)
      return;
    
    var boostResource = Resources.Load("UI/Boosts" + Board.Active.Level.Character.ToString()) as GameObject;
    if (boostResource)
    {
      CurrentBoostsGO = Instantiate(boostResource, transform) as GameObject;
      if (CurrentBoostsGO)
      {
        CurrentBoostsGO.transform.localPosition = boostResource.transform.position;
        CurrentBoostsGO.transform.localScale = Vector3.one;

        _cachedCharacter = Board.Active.Level.Character;
      }
    }
  }

  void OnDisable()
  {
  }

  void Update()
  {
    if (!IsClicksForProceedEnabled || _isClicked || TouchKitLite.instance.liveTouches.Count == 0)
    {
      return;
    }

    // Only the first live touch is checked, and proceeding happens when it ends, on release.
    var touch = TouchKitLite.instance.liveTouches[0];
    if (touch.phase == TouchPhase.Ended)
    {
      OnGoButtonClick();
    }
  }

  /// <summary>
  /// Called from animation events to switch the child Animation components on or off together; null
  /// entries are skipped.
  /// </summary>
  public void OnAnimationEnableChildAnimations()
  {
    foreach (Animation anim in ChildAnimations)
    {
      if (anim)
        anim.enabled = true;
    }
  }
  public void OnAnimationDisableChildAnimations()
  {
    foreach (Animation anim in ChildAnimations)
    {
      if (anim)
        anim.enabled = false;
    }
  }

  [Obsolete()]
  private IEnumerator WaitAutoProceed()
  {
    yield return new WaitForSeconds(_waitBeforeAutoProceedSeconds);

    OnGoButtonClick();
  }

  public void OnGoButtonClick()
  {
    if (_isClicked)
      return;

    _isClicked = true;

    Messenger.Broadcast("GoButtonPress");

    AddDarkenerBehaviour.IgnoreBoardSettleWait = false;

    DoPreBoardTransition();
  }

  public static bool ShowBoostScreen(bool allowTutorial = false)
  {
    if (MonoService<BoostsAssistant>.Instance.IsAnyBoostUnlocked())
    {
      // Set before the page opens and cleared again by OnGoButtonClick.
      AddDarkenerBehaviour.IgnoreBoardSettleWait = true;
      MonoService<UIAssistant>.Instance.ShowPage(nameof(LevelStartDescription));
      if (allowTutorial)
      {
        // Run on the UI service because this static method has no instance of its own to host the
        // coroutine.
        MonoService<UIAssistant>.Instance.StartCoroutine(TryToStartBoostCutScene());
      }
      return true;
    }

    return false;
  }

  private static IEnumerator TryToStartBoostCutScene()
  {
    var scenarios = MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.TaggedScenarios;
    // Null-safe lookup: a missing dictionary and a missing "Boost" key both yield null.
    var boostScenarios = scenarios?.ContainsKey("Boost") ?? false ? scenarios["Boost"] : null;
    if (boostScenarios != null && boostScenarios.Count > 0)
    {
      // Input is blocked while the page animation plays, checked once per frame, then released
      // before the scenario starts.
      Darkener.m.ActivateInputBlocker();
      var levelStartDescriptionPage = MonoService<UIAssistant>.Instance.GetPage(nameof(LevelStartDescription));
      while (levelStartDescriptionPage.IsPlaying)
      {
        yield return 0;
      }
      Darkener.m.DeactivateInputBlocker();

      if (scenarios != null && scenarios.ContainsKey("Boost"))
      {
        MonoService<CutSceneManager>.Instance.StartCoroutine(MonoService<CutSceneManager>.Instance.PlayScenario(boostScenarios));
      }
    }
  }

  public static void DoPreBoardTransition()
  {
    MonoService<UIAssistant>.Instance.ShowPage("FieldEmpty", false, true);
    MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevelView.SetBoardPosition(Board.Active);
    
    // Falls back to None when there is no active board or level, so the broadcasts still go out.
    var character = TBCharacter.ECharacter.None;
    if (Board.Active != null && Board.Active.Level != null)
    {
      character = Board.Active.Level.Character;
    }
    
    Messenger.Broadcast<TBCharacter.ECharacter>(Board.OnPreBoardTransition, character);
    Messenger.Broadcast<ScenarioType>(Board.OnBoardTransition, ScenarioType.CHARACTER_INTRODUCTION);
  }

  [Obsolete()]
  private void StopWaitingForAutoclick()
  {
    if (_waitCoro != null)
    {
      StopCoroutine(_waitCoro);
      _waitCoro = null;
    }
  }

  [Obsolete()]
  private void FillTargetView()
  {
    StringBuilder targetTextBuilder = new StringBuilder();
    int countRemainedTarget = Board.Active.Data.Targets.Count;
    for (var i = 0; i < Board.Active.Data.Targets.Count; i++)
    {
      if (Board.Active.Data.Targets[i].TargetText != String.Empty)
      {
        var Trans = MonoService<LocalizationAssistant>.Instance.GetLocalized(Board.Active.Data.Targets[i].TargetText);

        targetTextBuilder.Append((string.IsNullOrEmpty(Trans) ? Board.Active.Data.Targets[i].TargetText : Trans) + "\n");
        countRemainedTarget--;
      }
    }
    if (countRemainedTarget > 0)
    {
      targetTextBuilder.Append("\nClear all the ");

      for (var i = 0; i < Board.Active.Data.Targets.Count; i++)
      {
        if (Board.Active.Data.Targets[i].TargetText == String.Empty)
        {
          targetTextBuilder.Append(Board.Active.Data.Targets[i].Name + "s");
          if (i < Board.Active.Data.Targets.Count - 1)
          {
            targetTextBuilder.Append(", ");
          }
        }
      }

      targetTextBuilder.Append("!");
    }

    TargetDescription.text = targetTextBuilder.ToString();
  }
}
