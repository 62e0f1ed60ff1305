/*
 * Runs the play session for one level, which may hold several boards. StartLevel resets the
 * counters from the level data and starts the first board. StartBoard stops every coroutine on
 * this component and runs StartBoardRoutine, which builds the Board object, loads the level scene
 * when no level view exists yet, and then calls StartSession. StartSession launches BaseSession,
 * the hint loop and, for timed levels, TimeLimitation. BaseSession waits until either the
 * limitation flag or the target flag is set, then declares a loss, finishes the level, or moves on
 * to the next board. Move limits are checked only when CheckLimitations is called from outside.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class Session : MonoBehaviour
{
    bool _isPaused;
    /// <summary>
    /// Reports paused when the manual flag is set, when a timed pause is still counting down, or
    /// when SessionAssistant is not playing. The setter changes only the manual flag, so setting
    /// false does not clear the other two causes.
    /// </summary>
    public bool IsPaused
    {
        get
        {
            return _isPaused || PauseDuration > 0 || !MonoService<SessionAssistant>.Instance.IsPlaying;
        }
        set
        {
            _isPaused = value;
        }
    }
    float _pauseDuration;
    /// <summary>
    /// Assigning a value replaces any countdown that is running instead of adding to it. For
    /// example, setting 2 while 1 second remains leaves 2 seconds, counted by a fresh
    /// PauseCoroutineMethod.
    /// </summary>
    public float PauseDuration
    {
        get
        {
            return _pauseDuration;
        }
        set
        {
            if (_pauseCoroutine != null)
                StopCoroutine(_pauseCoroutine);
            _pauseDuration = value;
            _pauseCoroutine = PauseCoroutineMethod();
            StartCoroutine(_pauseCoroutine);
        }
    }
    IEnumerator _pauseCoroutine;
    /// <summary>
    /// Subtracts Time.smoothDeltaTime once per frame end. It then forces the value to exactly 0, so
    /// the check in IsPaused stops, and clears the handle so the setter has nothing to stop later.
    /// </summary>
    IEnumerator PauseCoroutineMethod()
    {
        while (_pauseDuration > 0)
        {
            _pauseDuration -= Time.smoothDeltaTime;
            yield return new WaitForEndOfFrame();
        }
        _pauseDuration = 0;
        _pauseCoroutine = null;
        yield break;
    }

    int _pauseBoardProgressionRequests;
    /// <summary>
    /// Clamped at zero, so an unmatched decrement stores 0 rather than -1. While the value is above
    /// zero, BaseSession holds back the move to the next board.
    /// </summary>
    public int PauseBoardProgressionRequests
    {
        get
        {
            return _pauseBoardProgressionRequests;
        }
        set
        {
            _pauseBoardProgressionRequests = Mathf.Max(0, value);
        }
    }

    public LevelView CurrentLevelView { get; set; }
    public LevelData CurrentLevel { get; private set; }
    public Board Board { get; private set; }
    
    public int EventCount;
    public int MovesPurchased { get; private set; }
    public int MovePurchaseCount { get; private set; }
    public int LastMovementId;

    bool _limitationRoutineIsOver;
    public int _moveCount;
    public bool OutOfLimit;
    /// <summary>
    /// Reads as 0 until a level is set, though the setter still stores the value. Each assignment,
    /// including those made through AddMoves and StartLevel, broadcasts OnMoveCountSet with the new
    /// count.
    /// </summary>
    public int MovesCount
    {
        get
        {
            if (CurrentLevel == null)
                return 0;
            return _moveCount;
        }
        set
        {
            _moveCount = value;
            SharedCore.Messenger.Broadcast<int>(SessionAssistant.Events.OnMoveCountSet, value);
        }

    }

    public bool ReachedTheTarget;
    public int Stars;
    public int SwapEvent;
    bool _targetRoutineIsOver;
    public float TimeLeft;
    public bool Wait;
    public int PreviousStarsForLevel;
    /// <summary>
    /// Handle for WaitForMovesPopup, kept so that repeated EnforceMovesLimit calls start only one
    /// waiting routine.
    /// </summary>
    Coroutine _waitForMovesPopupCoro;

    /// <summary>
    /// Must run before StartLevel, which logs an error and returns when CurrentLevel is null.
    /// </summary>
    public void Initialize(LevelData levelData)
    {
        CurrentLevel = levelData;
    }

    /// <summary>
    /// Each call counts as one purchase whatever the amount. Two calls of AddMoves(5) leave
    /// MovePurchaseCount at 2 and MovesPurchased at 10, and each call broadcasts through the
    /// MovesCount setter.
    /// </summary>
    public void AddMoves(int movesToAdd)
    {
        MovesCount += movesToAdd;
        MovePurchaseCount++;
        MovesPurchased += movesToAdd;
    }

    public void Addtime(float timeToAdd)
    {
        TimeLeft += timeToAdd;
    }

    public void StartLevel()
    {
        // Both guards only log and return, so no board starts and no session counters are reset.
        if (CurrentLevel == null)
        {
            Log.Error("StartLevel got null level");
            return;
        }
        var level = CurrentLevel;
        if (level.Boards.Count == 0 || level.Boards[0] == null)
        {
            Log.Error("Level has no valid boards");
            return;
        }

        if (!MonoService<ContentAssistant>.HasInstance())
            MonoService<ContentAssistant>.ForceInitialize("Scripts/ContentAssistant");

        // The callback is empty, so the request is made but nothing here uses the character it
        // returns.
        MonoService<CutSceneManager>.Instance.GetCharacterByIDAsync(CurrentLevel.Character, (Character c) => { });

        MovesPurchased = 0;
        MovePurchaseCount = 0;
        // Gives each board its position plus one. StartBoardRoutine and BaseSession subtract 1 to
        // get the board's own zero-based index, and pass the stored value to LoadNextMultiBoard as
        // the next board's index.
        for (int i = 0; i < CurrentLevel.Boards.Count; i++)
            CurrentLevel.Boards[i].NextBoardIndex = i + 1;
        MonoService<ScoreAssistant>.Instance.Score.Value = 0;
        // Reads the stars already saved for the selected level before play changes them.
        PreviousStarsForLevel = MonoService<ProfileAssistant>.Instance.LocalProfile.LevelProgression[MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevel].Stars;
        MovesCount = CurrentLevel.MoveCount;
        TimeLeft = CurrentLevel.Duration;
 
        SharedCore.Messenger.Broadcast(SessionAssistant.Events.OnLevelLoaded, CurrentLevel.Path);

        // The first board gets no ready callback. Later boards get one from BaseSession through
        // LoadNextMultiBoard.
        StartBoard(CurrentLevel.Boards[0], null);
    }

    public void StartBoard(BoardData profile, System.Action OnBoardReady)
    {
        // Stopping every coroutine ends the previous board's session, timer, hint and pause
        // routines. When this is reached through LoadNextMultiBoard, that includes the BaseSession
        // that called it. The pause countdown dies with the others, so its value is reset here by
        // hand.
        StopAllCoroutines();
        _pauseDuration = 0;
        StartCoroutine(StartBoardRoutine(profile, OnBoardReady));
    }

    public void Cleanup()
    {
        var sceneAssistant = MonoService<CutSceneManager>.Instance;
        sceneAssistant.StopBoardScenario();
        sceneAssistant.HideScene();

        Darkener.m.ActivateDarkener(false);
        Board = null;

        if (CurrentLevelView)
            CurrentLevelView.Cleanup(true);

        SharedCore.Messenger.Broadcast(SessionAssistant.Events.OnLevelCleanup, CurrentLevel);
    }

    public IEnumerator StartBoardRoutine(BoardData boardData, System.Action OnBoardReady)
    {
        // The old board stops its own coroutines and its reference is dropped. The single frame of
        // waiting lets that take effect before SessionAssistant is reset.
        if (Board)
        {
            Board.StopAllCoroutines();
            Board = null;
        }

        yield return null;
        MonoService<SessionAssistant>.Instance.Reset();

        // The object's name is the level name, an underscore and the board's zero-based index.
        var go = new GameObject(boardData.Level.Name + "_" + (boardData.NextBoardIndex - 1));
        Board = go.AddComponent<Board>();
        // The object's name is the level name, an underscore and the board's zero-based index.
        Board.transform.position = new Vector3(-9999, -9999, -9999); // Hiding Board so it doesn't appear on the next level while spawning
        Board.IndexInLevel = boardData.NextBoardIndex - 1;
        Board.Create(boardData);
        // Gravity is switched back on globally for every new board.
        Slot.IsGravityEnabledGlobal = true;

        // The scene is loaded only for the first board of a level. Later boards reuse the existing
        // level view and are only repositioned within it.
        if (CurrentLevelView == null)
        {
            // Loading Location for current level
            // A map may set its own background for its levels (the event maps do).
            string sceneName = RegionsAssistant.Instance.MBLSceneOverrideName() ?? Board.Active.Level.GameSceneBackground;
            yield return StartCoroutine(SceneLoader.Instance.BlockingLoad(sceneName));

            // Location loaded; Replacing UI buttons-stars and content
            SharedCore.Messenger.Broadcast(SessionAssistant.Events.OnLevelSceneLoaded);

            // Initializing LevelView
            yield return StartCoroutine(CurrentLevelView.Initialize());

            MonoService<CutSceneManager>.Instance.ShowCharacterWithEmotion(boardData.Level.Character);
            MonoService<Game>.Instance.emphaticContainer.SetActive(true);

            // When ShowBoostScreen returns true, none of these steps run here. Otherwise the board
            // page is shown, the routine waits until the loading and lose screens are gone, pauses
            // for the map timing, and then starts the pre-board transition.
            if (!LevelStartDescription.ShowBoostScreen(true))
            {
                MonoService<UIAssistant>.Instance.ShowPage("FieldEmpty");

                yield return new WaitWhile(
                    () => MonoService<UIAssistant>.Instance.isScreenActive("Loading") ||
                          MonoService<UIAssistant>.Instance.isScreenActive("LosePopup"));

                yield return new WaitForSeconds(MapTiming.Instance.PauseBeforeCharacterRunToBoard);

                // Starting board intro
                LevelStartDescription.DoPreBoardTransition();
            }
        }
        else
        {
            CurrentLevelView.SetBoardPosition(Board);
            // Ensure that board page is active
            MonoService<UIAssistant>.Instance.ShowPage("FieldEmpty");
        }

        // Starting the board here, just when everything is done & loaded
        ProfilingHelper.FinishEvent("LevelLoading");

        // Enabling the component runs OnEnable, which subscribes to target-met events.
        // EventCounter raises EventCount so the hint loop treats the new board as a fresh state.
        enabled = true;
        EventCounter();

        MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<BoardEndEvent>(Board);
        MonoService<ProfileAssistant>.Instance.LocalProfile.LastBoardPlayed = Board.IndexInLevel;

        // The ready callback runs only after the session coroutines have been started.
        StartSession(boardData.Level.Limitation);
        if (OnBoardReady != null)
            OnBoardReady();
    }

    /// <summary>
    /// ShowingHintRoutine shows a hint only when EventCount is above the value it last hinted for,
    /// so each increment allows one new hint.
    /// </summary>
    public void EventCounter()
    {
        EventCount++;
    }

    /// <summary>
    /// Resets both end flags before starting the routines that set them. Only time limits get a
    /// coroutine here; move limits rely on CheckLimitations being called.
    /// </summary>
    public virtual void StartSession(Limitation limitationType)
    {
        SharedCore.Messenger.Broadcast(SessionAssistant.Events.OnStartSession);
        MonoService<SessionAssistant>.Instance.IsPlaying = true;
        ReachedTheTarget = false;
        _targetRoutineIsOver = false;
        _limitationRoutineIsOver = false;
        if (limitationType == Limitation.Time)
            StartCoroutine(TimeLimitation());
        StartCoroutine(BaseSession());
        StartCoroutine(ShowingHintRoutine());
    }

    IEnumerator BaseSession()
    {
        // Polls once per frame. ReactToBoardTargetsMet sets the target flag, while TimeLimitation
        // or WaitForMovesPopup sets the limitation flag.
        while (!_limitationRoutineIsOver && !_targetRoutineIsOver)
            yield return null;

        if (Board.Active)
            Board.Active.IsFinished = true;
        SharedCore.Messenger.Broadcast("EndSession");
        MonoService<UIAssistant>.Instance.HidePage("FieldPauseButton");
        MonoService<UIAssistant>.Instance.HidePage("Pause");

        // A loss is decided by the target flag alone, even when the target and limit routines
        // ended together.
        if (!ReachedTheTarget)
        {
            SharedCore.Messenger.Broadcast(SessionAssistant.Events.OnBoardFailed, Board);
            DeclareLoss();
            yield break;
        }

        // Waits until the board has settled and no settle blockers are active before the win is
        // recorded.
        yield return StartCoroutine(Utils.WaitFor(() => Board.IsSettled && !Board.SettleBlockersActive, 0f));

        SharedCore.Messenger.Broadcast(Board.OnBoardCompleted, Board);
        var profile = MonoService<ProfileAssistant>.Instance.LocalProfile;
        profile.SetBoardBeaten(profile.SelectedLevel, Board.IndexInLevel);

        // Converts NextBoardIndex back to this board's own index. With 3 boards, the board stored
        // as 3 checks index 2 and counts as last.
        if (IsLastBoardInLevel(Board.Data.NextBoardIndex - 1))
        {
            SharedCore.Messenger.Broadcast(Board.OnFinalBoardCompleted);

            yield return new WaitForSeconds(0.8f);
            MonoService<UIAssistant>.Instance.ShowPage("TargetIsReached");
            AudioAssistant.Shot("TargetIsReached", 1f, 0);
            yield return new WaitForSeconds(2f);
            MonoService<UIAssistant>.Instance.ShowPage("Field");

            yield return StartCoroutine(YouWin());
            MonoService<UIAssistant>.Instance.ShowPage("Field");

            // YouWin may already have raised MaxLevel by this point. With a required level of 50,
            // a MaxLevel of 51 gives 50 >= 50, so the burn-down runs.
            if (MonoService<ProfileAssistant>.Instance.LocalProfile != null &&
                MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel - 1 >=
                MonoService<SessionAssistant>.Instance.RequiredLevelForEndGameSequence)
            {
                yield return StartCoroutine(StartEndGameBurnDown());
            }

            MonoService<SessionAssistant>.Instance.IsPlaying = false;
            // IsPlaying is cleared first, which also makes IsPaused report true.
            Board.Active.Data.NextBoardIndex++;
            SharedCore.Messenger.Broadcast(Board.OnBoardTransition, ScenarioType.CHARACTER_LEVEL_PASSED);

            if (Board.Active.Level.LevelNumber == 1)
                NanigansPlugin.SendUserEvent("tutorial");

            var score = MonoService<ScoreAssistant>.Instance.Score.Value;
            // The stars come from the final score through the level's StarsForScore.
            MonoService<ProfileAssistant>.Instance.LocalProfile.SetLevelBeaten(MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevel, score, Board.Active.Level.StarsForScore(score));
            MonoService<ProfileAssistant>.Instance.SaveProfile(false, null);
        }
        else
        {
            // External systems hold the board transition by raising PauseBoardProgressionRequests;
            // this waits until it returns to zero.
            while (PauseBoardProgressionRequests > 0)
                yield return null;

            SharedCore.Messenger.Broadcast(Board.OnNotFinalBoardCompleted);
            MonoService<CutSceneManager>.Instance.StopBoardScenario();

            // NextBoardIndex already points one past this board. On board 0 it is 1, so Boards[1]
            // starts next. The profile is saved only once the next board is ready.
            LoadNextMultiBoard(Board.Data.NextBoardIndex, () =>
            {
                SharedCore.Messenger.Broadcast(Board.OnBoardTransition, ScenarioType.CHARACTER_BOARD_TRANSITION);
                MonoService<ProfileAssistant>.Instance.SaveLocalProfile(null);
            });
        }
    }

    public void DeclareLoss()
    {
        MonoService<SessionAssistant>.Instance.ShowLosePopup();
    }

    public void DeclareWin()
    {
        MonoService<SessionAssistant>.Instance.ShowYouWinPopup();
    }

    IEnumerator YouWin()
    {
        AudioAssistant.Shot("YouWin", 1f, 0);
        PlayerPrefs.SetInt(Game.FirstTimeFlowCompletedFlag, 1);

        var profile = MonoService<ProfileAssistant>.Instance.LocalProfile;
        // Gives back the life the start spent (none while lives are unlimited), never above the limit.
        if (!profile.HasUnlimitedLives && profile["life"] < MonoService<ProjectParameters>.Instance.lifes_limit)
            profile["life"]++;

        int level = profile.SelectedLevel;
        profile.RecentLevelCompleted = PlayerProfile.LevelEndCondition.Win;

        // Only the main path advances MaxLevel, and only when the level just won equals MaxLevel.
        // Replaying an earlier level or a challenge level leaves it unchanged.
        switch (profile.SelectedLevelType)
        {
            case LevelPathType.ChallengePath:
                break;
            case LevelPathType.MainPath:
                if (profile.MaxLevel == level)
                    profile.MaxLevel++;
                break;
        }

        // Waits until CPanel.uiAnimation reaches zero, with a single frame before and after that
        // wait.
        yield return null;
        while (CPanel.uiAnimation > 0)
            yield return null;
        yield return null;
    }

    /// <summary>
    /// Levels with one board do nothing here, so no ready callback runs for them.
    /// </summary>
    public void LoadNextMultiBoard(int index, System.Action OnBoardReady)
    {
        if (CurrentLevel.Boards.Count > 1)
        {
            StartBoard(CurrentLevel.Boards[index], OnBoardReady);
        }
    }

    /// <summary>
    /// Uses &gt;=, so with 3 boards both index 2 and any larger index count as last.
    /// </summary>
    public bool IsLastBoardInLevel(int index)
    {
        return index >= CurrentLevel.Boards.Count - 1;
    }

    /// <summary>
    /// Only the move limit is checked here; time limits run in their own coroutine.
    /// </summary>
    public void CheckLimitations()
    {
        EnforceMovesLimit();
    }

    protected virtual void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keep exactly one listener while
        // the component is enabled.
        SharedCore.Messenger.AddListener<Board>(Board.OnBoardTargetsMet, ReactToBoardTargetsMet);
    }

    protected virtual void OnDisable()
    {
        SharedCore.Messenger.RemoveListener<Board>(Board.OnBoardTargetsMet, ReactToBoardTargetsMet);
    }

    /// <summary>
    /// Events from other boards are ignored. A match sets both the success flag and the end flag
    /// that BaseSession polls.
    /// </summary>
    void ReactToBoardTargetsMet(Board board)
    {
        if (board == Board)
        {
            ReachedTheTarget = true;
            _targetRoutineIsOver = true;
        }
    }

    /// <summary>
    /// Repeats burn-down passes, stopping when no active chip remains or none qualifies as a bonus
    /// chip. Because a zero count breaks out first, the while test is reached only with bonusChips
    /// above zero, so the loop ends through one of the two breaks. Unlike CrushAllPowerups, this
    /// count also requires the chip to be destroyable.
    /// </summary>
    IEnumerator StartEndGameBurnDown()
    {
        int bonusChips;
        do
        {
            yield return StartCoroutine(DoBurnDown());

            var activeChips = Board.Active.GetSlots(needActive: true, needEmpty: false, needAnchoredEmpty: false, needAnchoredFilled: true);
            if (!activeChips.Any())
                break;

            bonusChips = activeChips.Count(s => s.Chip.PowerId > 0 &&
                s.Chip.PowerId != 10 &&
                s.Chip.PowerId != 20 &&
                !s.Chip.ProtectedByBlock() &&
                s.Chip.destroyable);
            if (bonusChips == 0)
                break; // Nothing to destroy, not very common but possible

        } while (MovesCount > 0 || bonusChips > 0);

        yield return StartCoroutine(Utils.WaitFor(Board.GetIsSettled, .5f));
    }

    IEnumerator DoBurnDown()
    {
        // Each pass starts and, without a character, ends on a settled board. This keeps crushes
        // from overlapping falling chips.
        yield return StartCoroutine(Utils.WaitFor(Board.GetIsSettled, .1f));

        SharedCore.Messenger.Broadcast(Board.OnBoardBurnDownStarted);

        if (TBSessionAssistant.Instance.CurrentCharacter)
            yield return StartCoroutine(TBSessionAssistant.Instance.CurrentCharacter.ActivateMinigameBurndown());
        else
        {
            yield return StartCoroutine(CrushAllPowerups(0.1f));
            yield return StartCoroutine(Utils.WaitFor(Board.GetIsSettled, .1f));
        }
    }

    /// <summary>
    /// The list is taken once before any crush, so chips created by the crushes are not included in
    /// this call. One chip is crushed per delay, for example 0.1 seconds apart.
    /// </summary>
    public IEnumerator CrushAllPowerups(float delay)
    {
        var validChips = Board.GetSlots(needActive: true, needEmpty: false, needAnchoredEmpty: false, needAnchoredFilled: true).Where(
            (s) => s.Chip.PowerId > 0 && s.Chip.PowerId != 10 &&
            s.Chip.PowerId != 20 && !s.Chip.ProtectedByBlock()).ToList();

        foreach (Slot chip in validChips)
        {
            Board.Active.Crush(chip.X, chip.Y, helpingEffects: true, chipUsedForBurnDown: true);
            yield return new WaitForSeconds(delay);
        }
    }

    /// <summary>
    /// Increments before returning, so the first call after a start of 0 returns 1.
    /// </summary>
    public int GetMovementId() { LastMovementId++; return LastMovementId; }

    /// <summary>
    /// Waits HintStartDelay first. Each round then waits until no cutscene, tutorial or pause is
    /// active and the board has stayed settled for HintTimeout.
    /// </summary>
    IEnumerator ShowingHintRoutine()
    {
        int hintOrder = 0;
        yield return new WaitForSeconds(MonoService<SessionAssistant>.Instance.HintStartDelay);
        while (!ReachedTheTarget)
        {
            while (CutSceneManager.isPlaying || !MonoService<SessionAssistant>.Instance.IsPlaying || IsPaused || CutSceneManager.TutorialActive > 0)
                yield return null;
            yield return StartCoroutine(Utils.WaitFor(Board.GetIsSettled, MonoService<SessionAssistant>.Instance.HintTimeout));
            // These conditions can change during the wait above, so they are checked again.
            // Continue restarts the round and waits again.
            if (CutSceneManager.isPlaying || !MonoService<SessionAssistant>.Instance.IsPlaying || CutSceneManager.TutorialActive > 0)
                continue; // Between frame changes

            // A hint is shown once per EventCount value. The inner loop then blocks until
            // EventCount changes, so no second hint appears for the same state.
            if (EventCount > hintOrder)
            {
                hintOrder = EventCount;
                ShowHint();
            }

            while (hintOrder == EventCount)
                yield return null;
        }
    }

    void ShowHint()
    {
        if (IsPaused || !Board)
            return;

        // Prefers the move with the highest potential and breaks ties with a coin flip. Matched
        // patterns are used only when no such move exists.
        if (Board.MovesThatMix.Any())
        {
            var hintMove = Board.MovesThatMix.Aggregate((move1, move2) =>
            {
                if (move1.potential == move2.potential)
                    return UnityEngine.Random.value < 0.5f ? move1 : move2;
                return move1.potential > move2.potential ? move1 : move2;
            });
            if (hintMove == null)
                return;
            Slot fromChip = Board[hintMove.fromX, hintMove.fromY];
            Slot toChip = Board[hintMove.toX, hintMove.toY];

            if (fromChip && fromChip.Chip && toChip && toChip.Chip)
            {
                // Passes EventCount to Flashing along with the two chips of the chosen move.
                fromChip.Chip.View.Flashing(EventCount);
                toChip.Chip.View.Flashing(EventCount);
            }
        }
        else if (Board.MatchedOneOffPatterns.Any())
        {
            // For patterns, the lower Priority value wins, the opposite direction from move
            // potential.
            var hintPattern = Board.MatchedOneOffPatterns.Aggregate((pattern1, pattern2) =>
            {
                if (pattern1.Pattern.Priority == pattern2.Pattern.Priority)
                    return UnityEngine.Random.value < 0.5f ? pattern1 : pattern2;
                return pattern1.Pattern.Priority < pattern2.Pattern.Priority ? pattern1 : pattern2;
            });
            if (hintPattern == null)
                return;

            foreach (var item in hintPattern.PatternMatchedIndices)
            {
                Slot chip = Board[item.x, item.y];
                if (chip && chip.Chip)
                {
                    chip.Chip.View.Flashing(EventCount);
                }
            }
        }
    }

    public string GetTargetModeName()
    {
        // Returns "Target Score" when either the current board or the selected level's first board
        // has no targets.
        if ((Board && Board.Data.Targets.Count == 0) || (Level.Selected != null && Level.Selected.Boards[0].Targets.Count == 0))
            return "Target Score";
        return "Target Collection";
    }

    IEnumerator TimeLimitation()
    {
        OutOfLimit = false;
        // Counts down in whole seconds, one per WaitForSeconds(1) tick. No time is taken while a
        // cutscene plays or while timeScale is not 1. The clamp keeps TimeLeft from going below 0.
        while (TimeLeft > 0 && !_targetRoutineIsOver)
        {
            if (!CutSceneManager.isPlaying && Time.timeScale == 1f)
                TimeLeft--;
            TimeLeft = Mathf.Max(TimeLeft, 0);

            // The warning sound plays on every tick once 5 or fewer seconds remain.
            if (TimeLeft <= 5)
                AudioAssistant.Shot("TimeWarrning", 1f, 0);

            yield return new WaitForSeconds(1f);

            if (TimeLeft <= 0)
            {
                // Waits for settling until no Chip in the scene is still destroying. A chain that
                // completes the target can still turn the result into a win.
                do
                {
                    yield return StartCoroutine(Utils.WaitFor(Board.GetIsSettled, 1f));
                } while (FindObjectsOfType<Chip>().ToList().Find(x => x.Destroying) != null);

                // Continue goes back to the loop test, which exits when the target flag is set.
                if (ReachedTheTarget)
                    continue;

                yield return StartCoroutine(Utils.WaitFor(() => (Board ? Board.IsSettled : true) && !IsPaused, 1f));

                SharedCore.Messenger.Broadcast(SessionAssistant.Events.OnBoardFailed, Board);
                MonoService<ProfileAssistant>.Instance.LocalProfile.RecentLevelCompleted = PlayerProfile.LevelEndCondition.Loose;
                MonoService<UIAssistant>.Instance.ShowPage("NoMoreMoves");
                AudioAssistant.Shot("NoMoreMoves", 1f, 0);
                // Wait stays true until something outside this routine clears it. The loop test
                // then runs again, so time added through Addtime resumes the countdown.
                Wait = true;

                while (Wait)
                    yield return new WaitForSeconds(0.5f);
            }
        }

        yield return StartCoroutine(Utils.WaitFor(Board.GetIsSettled, 1f));

        // OutOfLimit is set only when time really ran out, not when the target ended the loop.
        if (TimeLeft <= 0)
            OutOfLimit = true;

        _limitationRoutineIsOver = true;
    }

    void EnforceMovesLimit()
    {
        // Acts only on move-limited levels that have run out of moves. It does nothing while the
        // current character is pending activation or active, or while VisualCloneChip reports
        // actions in progress.
        if (Board && Board.Level != null && Board.Data.Level.Limitation == Limitation.Moves && MovesCount <= 0 &&
            (!TBSessionAssistant.Instance.CurrentCharacter || !TBSessionAssistant.Instance.CurrentCharacter.IsPendingActivation))
        {
            if (!TBSessionAssistant.Instance.CurrentCharacter || !TBSessionAssistant.Instance.CurrentCharacter.IsActive())
            {
                if (!VisualCloneChip.IsAnyActions())
                {
                    SharedCore.Messenger.Broadcast(SessionAssistant.Events.OnBoardFailed, Board);
                    MonoService<ProfileAssistant>.Instance.LocalProfile.RecentLevelCompleted = PlayerProfile.LevelEndCondition.Loose;
                    MonoService<UIAssistant>.Instance.ShowPage("NoMoreMoves");
                    AudioAssistant.Shot("NoMoreMoves", 1f, 0);
                    // Play stays stopped until Wait is cleared. If WaitForMovesPopup is already
                    // running, only the popup and the broadcast are repeated.
                    Wait = true;

                    if (_waitForMovesPopupCoro == null)
                        _waitForMovesPopupCoro = StartCoroutine(WaitForMovesPopup());
                }
            }
        }
    }

    /// <summary>
    /// Waits until Wait is cleared and then checks moves again. When moves were added, for example
    /// by AddMoves(5), play continues. When they are still 0 or fewer, the limitation flag ends the
    /// session as a loss.
    /// </summary>
    IEnumerator WaitForMovesPopup()
    {
        while (Wait)
            yield return new WaitForSeconds(0.5f);
        _waitForMovesPopupCoro = null;

        if (MovesCount <= 0)
        {
            OutOfLimit = true;
            _limitationRoutineIsOver = true;
        }
    }
}
