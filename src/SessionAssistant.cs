using System.Linq;

using UnityEngine;


using SharedCore;



[PrefabAttribute]
public class SessionAssistant : MonoService<SessionAssistant>
{
	/// <summary>
	/// Set by StartLevel from its skipDialogs argument on every level start.
	/// </summary>
	public bool InstantBoardTransitions = false;
	
	public static class Events
    {
        public static string OnMoveCountSet = "MoveCountSet";
        public static string OnBoardFailed  = "BoardFailed";
        
        public static string OnExtraMovesAdded = "ExtraMovesAdded";
        public static string OnExtraMovesPurchased = "OnExtraMovesPurchased";
        public static string OnLivesRefill = "OnLivesRefill";
        
        public static string OnLevelLoadStart = "OnLevelLoadStart";
        public static string OnLevelLoaded    = "LevelLoaded";
        public static string OnLevelSceneLoaded    = "OnLevelSceneLoaded";
        public static string OnLevelCompleted = "LevelCompleted";
        public static string OnLevelCleanup   = "LevelQuit";
        public static string OnLevelCleanupNoParameter   = "OnLevelCleanup";
        public static string OnLevelBackToMap = "OnLevelBackToMap";
        
        public static string OnSwapEvent = "OnSwapEvent";
        public static string OnSwapMatch = "OnSwapMatch";
		public static string OnSwapMix = "OnSwapMix";

        public static string OnStartSession = "StartSession";
        public static string IsPlaying      = "IsPlaying";


        public static string StartingLevelWithTutorial = "StartingLevelWithTutorial";
        public static string ShowToastForCharacterFieldActivation = "OnCharacterActivatedField";
    }

	[HeaderAttribute("EGS")][SpaceAttribute(10)]
	public float RequiredLevelForEndGameSequence = 3;

	[HeaderAttribute("Hint")]
	public float HintTimeout = 7;
	public float HintStartDelay = 1;

	bool _IsPlaying = false;
	/// <summary>
	/// Gets or sets if the Gameplay is running. Level Assistant also broadcast "IsPlaying" as a message
	/// so every one can know when the game is no longer running
	/// </summary>
	/// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
	public bool IsPlaying{
		// The setter broadcasts on every assignment, even when the value does not change.
		get
		{ 
			return _IsPlaying;
		}
		set
		{
			_IsPlaying = value;
			Messenger.Broadcast( SessionAssistant.Events.IsPlaying, _IsPlaying );
		}
	}


	/// <summary>
	/// represents the current gameplay sesion, containing a board 
	/// and provide some way to apply some modifiers on the current level
	/// the tutorial for example, hijack the gameplay session and adjust
	/// the board before the player actually gets in in gui assistant when it 
	/// calls <see cref="GenerateNewSession"/>
	/// and quits the session with a call to <see cref="Quit"/>
	/// </summary>
	public Session CurrentSession{get;protected set;}


    /// <summary>
    /// Static, so it is shared by every instance and outlives the scene.
    /// </summary>
    public static bool DownloadOnRetry = false;
    public static bool WasLastSessionHightScore = false;
    bool _bRetrySyncCompleted = false;

    
	void Start()
	{
	}

    bool hasEverStarted = false;

    void OnApplicationPause(bool pauseStatus)
    {
    }

	/// <summary>
	/// this reset the assistant to a neutral state
	/// can be note/mark as virtual for the user to override it in child class
	/// </summary>
	public virtual void Reset()
	{
		IsPlaying = false;
		AnimationAssistant.Instance.swapping = false;
	}	
	
	/// <summary>
	/// this a boost that let the player add some
	/// moves in order to win the game when those are
	/// all consumed
	/// </summary>
	public int AddExtraMoves()
	{
		// Returns 0 without calling Continue, so callers can tell that no moves were granted.
		if(!IsPlaying || !CurrentSession)
		{
			return 0;
		}

		// Fixed grant; the returned count is what was actually added.
		int count = 5;
		CurrentSession.AddMoves( count );


		ItemCounter.RefreshAll();
		
		Messenger.Broadcast(SessionAssistant.Events.OnExtraMovesAdded);

		Continue();
		
		return count;
	}

	/// <summary>
	/// this a boost that let the player throw
	/// a fury chicken and refill the lives bar
	/// </summary>
	public void RefillLives()
	{
		// Sets lives to the limit rather than adding, so refilling when already full changes
		// nothing.
		ProfileAssistant.Instance.LocalProfile["life"] = ProjectParameters.Instance.lifes_limit;
		
		ItemCounter.RefreshAll();
		
		Messenger.Broadcast(SessionAssistant.Events.OnLivesRefill);
	}

	public bool IsFullLives()
	{
		// Only exact equality counts as full; a stored value above the limit reports false.
		if(ProfileAssistant.Instance.LocalProfile["life"] == ProjectParameters.Instance.lifes_limit)
		{
			return true;
		}
		
		return false;
	}

	public void AddExtraTime()
	{
		if(!IsPlaying || !CurrentSession)
		{
			return ;
		}

		// Each call spends one stored "time" item for 15 added to the session; with zero items
		// nothing is spent or added.
		if(ProfileAssistant.Instance.LocalProfile["time"] == 0)
		{
			return ;
		}

		ProfileAssistant.Instance.LocalProfile["time"]--;

		ItemCounter.RefreshAll();
		
		CurrentSession.Addtime(15);
		
		Continue();
	}

	/// <summary>
	/// Continue after a Win/Lose popup occure (or other modal window in fact)
	/// </summary>
	public void Continue()
	{
		// With no session the pages stay hidden and nothing resumes.
		if(CurrentSession != null)
		{
			UIAssistant.Instance.ShowPage("Field");
            UIAssistant.Instance.ShowPage("FieldPauseButton", false, true);

			CurrentSession.Wait = false;
		}
	}

	/// <summary>
	/// this generate a new gameplay session and populate it
	/// with the data object passed in parameter
	/// </summary>
	/// <param name="data">level data</param>
	public virtual void GenerateNewSession(LevelData data)
    {
		// fist destroy any existing session if needed
		if(CurrentSession)
		{
			// Cleanup runs before Destroy, which Unity defers to the end of the frame. Dropping
			// the reference makes the new component the only one that is used.
			CurrentSession.Cleanup();
			Destroy(CurrentSession);
			CurrentSession = null;
		}
		
		// then create a new session
		CurrentSession = this.gameObject.AddComponent<Session>();
		CurrentSession.Initialize(data);
    }

	/// <summary>
	/// this restart a level by starting a new session with the CurrentLevel in the session
	/// </summary>
	public void RestartLevel()
	{
        // if we're downloading custom levels and this is the first time the retry button is pressed, download before restarting
        if (DownloadOnRetry && !_bRetrySyncCompleted)
        {
            // With DownloadOnRetry on, the callback always resets the flag to false after its
            // StartLevel, so every retry downloads again.
            DoRetrySync(CurrentSession.CurrentLevel);
            return;
        }

		// Captured before Quit, because Quit destroys the session and sets CurrentSession to null.
		LevelData level = CurrentSession.CurrentLevel;
        // Stays off the map. StartLevel is then called with callQuit false so the level is not
        // quit twice, and with no loading screen.
        Quit(false);
        if (CutSceneManager.Instance.CurrentCharacter)
            CutSceneManager.Instance.CurrentCharacter.Show(string.Empty);
        // If the session had no level, the level is quit and nothing restarts.
        if (level != null)
            StartLevel(level, false, false, false);
	}

	
	public void StartLevel(LevelData data, bool skipDialogs=false, bool isShowLoading = true,  bool callQuit = true)
    {
        WasLastSessionHightScore = false;

		InstantBoardTransitions = skipDialogs;

        if (isShowLoading)
        {
          LoadingScreen.ShowLoadingScreen();
        }

		ABTestManager.Instance.ReportEnteredExperiments("OnLevelStarted");

		// Profile counters use SelectedLevel, not the passed data, so they follow whichever level
		// is selected.
		ProfileAssistant.Instance.LocalProfile.LastLevelPlayed = ProfileAssistant.Instance.LocalProfile.SelectedLevel;
		++ProfileAssistant.Instance.LocalProfile.NumberGamesPlayed;
		ProfileAssistant.Instance.LocalProfile.LastSessionStart = System.DateTime.UtcNow;
		ProfileAssistant.Instance.LocalProfile.IncrementGamesPlayedOnLevel (ProfileAssistant.Instance.LocalProfile.SelectedLevel);
		AnalyticsAssistant.Instance.RegisterEventMonitor<LevelStartedEvent>(data, ProfileAssistant.Instance.LocalProfile["life"]+1);
		AnalyticsAssistant.Instance.RegisterEventMonitor<LevelEndEvent>(data);

		ProfileAssistant.Instance.LocalProfile.RecentLevelCompleted = PlayerProfile.LevelEndCondition.None;

		// The first start has nothing to tear down. Later starts quit unless the caller has
		// already quit, as RestartLevel does.
		if(hasEverStarted && callQuit) Quit(false);
		hasEverStarted = true;
		
		GenerateNewSession(data);

        // Fires if the level has tagged scenarios or any board has scenario data. It is sent
        // before CurrentSession.StartLevel so listeners can adjust the board first.
        if ((data.TaggedScenarios != null && data.TaggedScenarios.Count > 0) || data.Boards.Any(b => b.ScenarioData != null && b.ScenarioData.Count > 0))
            Messenger.Broadcast(SessionAssistant.Events.StartingLevelWithTutorial);

        // Read after GenerateNewSession, so it is the version of the level the new session holds.
        ProfileAssistant.Instance.LocalProfile.LastLevelVersionPlayed = CurrentSession.CurrentLevel.ConfigVersion;
        CurrentSession.StartLevel();
	}

    /// <summary>
    /// Run a DownloadAndSaveLevel for the level
    /// Use when the user retries a level in a custom build with retries enabled
    /// </summary>
    /// <param name="levelData"></param>
    public void DoRetrySync(LevelData levelData)
    {
        DropboxBrowser.Instance.DownloadSingleLevel(levelData.Name, () =>
        {
            _bRetrySyncCompleted = true;
            StartLevel(LevelData.Load(levelData.Path));
            _bRetrySyncCompleted = false;
        });
    }

	/// <summary>
	/// this cleanup the last session, and go back to MapAssistant (main gui/map/menu, the hud may not hide sometimes)
	/// </summary>
	public void Quit(bool showMap = true)
    {
        IsPlaying = false;

		if(CurrentSession)
		{
			CurrentSession.Cleanup();
			Destroy(CurrentSession);
			CurrentSession = null;
		}
        else
        {
            // Even with no session, cutscene state is stopped and hidden.
            CutSceneManager.Instance.StopBoardScenario();
            CutSceneManager.Instance.HideScene();
        }

        // Sent on both paths, whether or not a session existed.
        Messenger.Broadcast(Events.OnLevelCleanupNoParameter);
        
		if (showMap)
		{
            // this could have unloaded the loaded scenes, so lets unload em
            SceneLoader.UnloadLastLoadedScene(true);
			Messenger.Broadcast(SessionAssistant.Events.OnLevelBackToMap);
			UIAssistant.Instance.ResetUIAssistantState();
			Resources.UnloadUnusedAssets();
			UIAssistant.Instance.ShowMap();
		}
    }
		
	/// <summary>
	/// Shows the lose popup.
	/// </summary>
	public void ShowLosePopup()
	{
		IsPlaying = false;

        // Keeps the best score: stored 1200 and current 900 leaves 1200. Needs a live session and
        // an entry for that level number.
        ProfileAssistant.Instance.LocalProfile.LevelProgression[CurrentSession.Board.LevelNumber].Score = Mathf.Max(ProfileAssistant.Instance.LocalProfile.LevelProgression[CurrentSession.Board.LevelNumber].Score, ScoreAssistant.Instance.Score.Value);
        ProfileAssistant.Instance.LocalProfile.RecentLevelCompleted = PlayerProfile.LevelEndCondition.Loose;
		
        AudioAssistant.Shot("YouLose");
        // false marks the completion as a loss.
        Messenger.Broadcast(SessionAssistant.Events.OnLevelCompleted, CurrentSession.CurrentLevel, false );
		
        // Path types other than these two show no popup.
        switch (ProfileAssistant.Instance.LocalProfile.SelectedLevelType)
        {
            case LevelPathType.ChallengePath:
				UIAssistant.Instance.ShowPage("LosePopup-Challenge");
                break;
            case LevelPathType.MainPath:
                UIAssistant.Instance.ShowPage("YouLose");
                break;
        }
    }


	/// <summary>
	/// Shows the you win popup.
	/// </summary>
	public void ShowYouWinPopup()
	{

		switch (ProfileAssistant.Instance.LocalProfile.SelectedLevelType)
		{
		case LevelPathType.ChallengePath:
			UIAssistant.Instance.ShowPage("WinPopup-Challenge");
			break;
		case LevelPathType.MainPath:
			UIAssistant.Instance.ShowPage("YouWin");
			break;
		}
	}

    public bool CanIAnimate()
    {
        // Animation is allowed only with a session that is not paused and has no matches in
        // progress.
        return CurrentSession && !CurrentSession.IsPaused && CurrentSession.Board.MatchingCount == 0;
    }

    public bool CanIWait()
    {
        // Without a session or board, only IsPlaying decides.
        return IsPlaying && (CurrentSession && CurrentSession.Board ? CurrentSession.Board.IsSettled : true);
    }
}
