/*
 * Starts a level as a single coroutine. It announces loading, waits for the title screen, level
 * check, popup and loading screen to settle, spends a life, starts the session, and swaps the
 * character object-pool category when the level's character changes. _startLevelEnumerator guards
 * against overlapping starts: StartLevel ignores calls while it is set, and the routine clears it
 * on both its early exit and its normal end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class LevelLoaderAssistant : MonoBehaviour
{
    private static LevelLoaderAssistant _instance;
    private string _currentlyLoadedCharacterPoolCategory = string.Empty;
    private IEnumerator _startLevelEnumerator;

    public static LevelLoaderAssistant Instance
    {
        get
        {
            // Falls back to a scene search when Awake has not yet run on an instance, and gives
            // null if none is found.
            if (_instance == null)
            {
                _instance = FindObjectOfType<LevelLoaderAssistant>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void OnEnable()
    {
        // If the object was deactivated mid-routine, the coroutine stopped before it could clear
        // the handle; resetting it here lets StartLevel run again.
        _startLevelEnumerator = null;
    }

    public void StartFirstGameFlow()
    {
        ProfileAssistant.Instance.LocalProfile.LastLevelPlayed = 0;
        // isFirstLevelFlow skips the title-screen wait, and passing false for validateLevelNumber
        // skips waiting for Level.Selected to match the profile's selected level.
        StartLevel(true, false);
    }

    public void StartLevel(bool isFirstLevelFlow = false, bool validateLevelNumber = true )
    {
        if (_startLevelEnumerator == null)
        {
            _startLevelEnumerator = StartLevelRoutine(isFirstLevelFlow, validateLevelNumber);
            StartCoroutine(_startLevelEnumerator);
        }
    }

    private IEnumerator StartLevelRoutine(bool isFirstLevelFlow = false, bool validateLevelNumber = true)
    {
		SharedCore.Messenger.Broadcast(SessionAssistant.Events.OnLevelLoadStart);
		ProfilingHelper.StartEvent("LevelLoading");
		yield return 0;

        if (Level.Selected == null)
        {
            Log.Error("Level.Selected is null, can't start");
            _startLevelEnumerator = null;
            yield break;
        }

        LoadingScreen.ShowLoadingScreen();

		while( !isFirstLevelFlow && TitleScreen.Instance && TitleScreen.Instance.gameObject.activeInHierarchy == true )
		{
		    yield return null;
		}

        // A negative SelectedLevel skips the level-number wait entirely.
        if (validateLevelNumber && ProfileAssistant.Instance.LocalProfile.SelectedLevel >= 0)
        {
            while (Level.Selected.LevelNumber != ProfileAssistant.Instance.LocalProfile.SelectedLevel)
            {
                yield return 0;
            }
        }

		while( (LevelSelectedPopup.Instance && !LevelSelectedPopup.Instance.IsHidden) || ( LoadingScreen.Instance && !LoadingScreen.Instance.IsCanStartAssetLoading ) )
		{
		    yield return null;
		}

        yield return null;

        // A life is spent before the session starts, unless lives are unlimited now. The save runs a
        // frame later on ProfileAssistant, so it does not depend on this object staying active.
        if (!ProfileAssistant.Instance.LocalProfile.HasUnlimitedLives)
            ProfileAssistant.Instance.LocalProfile[ "life" ]--;
        SessionAssistant.Instance.StartLevel(Level.Selected);
        ProfileAssistant.Instance.StartCoroutine(SaveAfterDelay());
       
         try
        {
            string characterPoolCategory = Level.Selected.Character.ToString();
            // Pool categories are keyed by the character's name, and the old category is torn down
            // before the new one is built. A throw here is logged without ending the routine, so
            // the handle is still cleared below.
            if (_currentlyLoadedCharacterPoolCategory != characterPoolCategory)
            {
                if (!string.IsNullOrEmpty(_currentlyLoadedCharacterPoolCategory))
                {
                    ObjectPoolManager.Instance.TearDownCategory(_currentlyLoadedCharacterPoolCategory);
                }
                if (!string.IsNullOrEmpty(characterPoolCategory))
                {
                    ObjectPoolManager.Instance.InitializeCategory(characterPoolCategory);
                    _currentlyLoadedCharacterPoolCategory = characterPoolCategory;
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogException (ex);
        }
        yield return null;
        _startLevelEnumerator = null;
    }

    private IEnumerator SaveAfterDelay()
    {
        yield return 0;
        ProfileAssistant.Instance.SaveLocalProfile();
    }
}
