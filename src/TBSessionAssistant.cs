/*
 * Session assistant for character sessions. It exposes the cut-scene character only while a
 * session with a board exists, and starts that character's crush or mix minigame activation as
 * coroutines. The running activation is kept in activateCharCoroutine so
 * StopCharacterActivationRoutine can stop it; completion and Reset clear it. GenerateNewSession
 * replaces the session component with a fresh TBSession.
 */
using System.Collections;
using UnityEngine;

public class TBSessionAssistant : SessionAssistant
{
    #region Singleton

    public static TBSessionAssistant Instance
    {
        get
        {
            // Throws InvalidCastException if the registered SessionAssistant service is not a
            // TBSessionAssistant.
            return (TBSessionAssistant)MonoService<SessionAssistant>.Instance;
        }
    }

    #endregion Singleton

    #region Properties

    public TBCharacter CurrentCharacter
    {
        get
        {
            if (CutSceneManager.Instance == null ||
                CurrentSession == null ||
                CurrentSession.Board == null)
                return null;

            if (CutSceneManager.Instance.CurrentCharacter)
                return CutSceneManager.Instance.CurrentCharacter;

            return null;
        }
    }

    public bool LoadingCharacter
    {
        get
        {
            if (CutSceneManager.Instance == null ||
                CurrentSession == null ||
                CurrentSession.Board == null)
                return false;
            
            return CutSceneManager.Instance.LoadingCharacter;
        }
    }

    /// <summary>
    /// True while a character is loading, or while the current one is pending activation or active.
    /// </summary>
    public bool CharacterBusy {
        get{
            return LoadingCharacter || (CurrentCharacter != null && (CurrentCharacter.IsPendingActivation || CurrentCharacter.IsActive()));
        }
    }
    #endregion Properties

    #region Overrides

    private Coroutine activateCharCoroutine;

    public override void Reset()
    {
        base.Reset();
        // Clears the handle without stopping the coroutine.
        activateCharCoroutine = null;
    }

    public void ActivateCharacter(IMinigame minigameOverride = null)
    {
        // Nothing starts without a character or while it already runs a minigame; a new start
        // overwrites the stored handle.
        if( CurrentCharacter )
        {
            if (!CurrentCharacter.HasActiveMinigame)
            {
                activateCharCoroutine = StartCoroutine(ActivateCharacterCoroutine(minigameOverride));
            }
        }
    }

    IEnumerator ActivateCharacterCoroutine(IMinigame minigameOverride)
    {
        // Waits for the character's own activation coroutine before clearing the handle.
        yield return StartCoroutine(CurrentCharacter.ActivateMinigameCrush(minigameOverride));
        activateCharCoroutine = null;
    }

    public void ActivateCharacterMix(Chip a, Chip b, Vector3 mixPosition, IMinigame minigameOverride = null)
    {
        if (CurrentCharacter)
        {
            if (!CurrentCharacter.HasActiveMinigame)
            {
                activateCharCoroutine = StartCoroutine(ActivateCharacterMixCoroutine(a, b, mixPosition, minigameOverride));
            }
        }
    }

    IEnumerator ActivateCharacterMixCoroutine(Chip a, Chip b, Vector3 mixPosition, IMinigame minigameOverride)
    {
        yield return StartCoroutine(CurrentCharacter.ActivateMinigameMix(a, b, mixPosition, minigameOverride));

        activateCharCoroutine = null;
    }

    public void StopCharacterActivationRoutine()
    {
        if (activateCharCoroutine != null)
        {
            StopCoroutine(activateCharCoroutine);
            activateCharCoroutine = null;
        }
    }

    public override void GenerateNewSession(LevelData data)
    {
        // The old session is cleaned up and its component destroyed before a new TBSession is
        // added, so only one session is referenced; Destroy itself takes effect at the end of the
        // frame.
        if (CurrentSession)
        {
            CurrentSession.Cleanup();
            Destroy(CurrentSession);
            CurrentSession = null;
        }

        CurrentSession = gameObject.AddComponent<TBSession>();
        CurrentSession.Initialize(data);
    }
    #endregion Overrides

    /// <summary>
    /// Event name strings for character ability activation.
    /// </summary>
    public static class TBEvents
    {
        public static string CharacterAbilityActivated = "CharacterAbilityActivated";
        public static string CharacterAbilityActivationConfirmed = "CharacterAbilityActivationConfirmed";
        public static string CharacterAbilityActivatedAfterWait = "CharacterAbilityActivatedAfterWait";
        public static string SetMaintainActivationAnimation = "SetMaintainActivationAnimation";
    }

}
