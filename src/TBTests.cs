/*
 * Scripted play tests for the match board, each a coroutine driven by the Tests base class. Each
 * test builds board data, places chips with Set, starts a game, then performs swaps or waits for
 * the board to settle. Results are recorded through Check and Info, after which the test ends the
 * game and calls Complete. Block and chip counts are read from the current session's board before
 * and after the action.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

using Random = UnityEngine.Random;

public class TBTests : Tests
{
    #region Fields

    public bool RunTests = false;

    #endregion Fields

    #region Tests

    /// <summary>
    /// Passes if, after settling on a 5 by 5 board with no chips, no slot is left without a chip.
    /// </summary>
    IEnumerator Test_EmptyBoard()
    {
        LogEx.Log(this, "Testing If given a board with all empty slots, does the board populate with chips and settle within 10 seconds?");

        //Setup board
        var bd = CreateBoard(5, 5, true, Tests.Fill.NONE);

        //Setup test
        Tests.InParams.TimeLength = 10;
        yield return StartCoroutine(StartGame(bd));

        //Test
        yield return StartCoroutine(WaitForSettle());
        Check(!board.GetSlots(false, false, false, true, false).Any(delegate (Slot slot) {
                return slot.Chip == null;
            }
        ));

        //clean up
        yield return StartCoroutine(EndGame());
        Complete();
    }

    IEnumerator Test_Mix()
    {
        LogEx.Log(this, "Testing M4+M4 mix");

        //Setup board
        var bData = CreateBoard(8,8,false,Tests.Fill.BLOCKS);

        // Two adjacent red MTL chips at (3,3) and (4,3) on a board of blocks.
        Set(bData, 3,3,"MTL",ChipColor.Red);
        Set(bData, 4,3,"MTL",ChipColor.Red);

        yield return StartCoroutine(StartGame(bData));

        // Two is added to the counted blocks, so the destroyed figure below is the drop in block
        // count plus two; 37 is expected.
        var numBlocks = MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetSlots (false, false, false, true, false).Count ((Slot slot) => slot.Block != null) + 2;
        
        //TEST
        yield return StartCoroutine(SmartSwap (false, ChipColor.Multicolor));
        
        var numBlocksNow = MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetSlots (false, false, false, true, false).Count ((Slot slot) => slot.Block != null);

        int numBlocksDestroyed = numBlocks - numBlocksNow;
        Info (numBlocksDestroyed + " blocks were destroyed by MTL+MTL", Check (numBlocksDestroyed == 37));


        //clean up
        yield return StartCoroutine(EndGame());
        Complete();
    }

    IEnumerator Test_MixM5()
    {
        LogEx.Log(this, "Testing M5+M5 mix");

        //Setup board
        var bData = CreateBoard(8, 8, false, Tests.Fill.RANDOM);

        Set(bData, 3, 3, "M5", ChipColor.Red);
        Set(bData, 4, 3, "M5", ChipColor.Red);
        Set(bData, 5, 3, null, ChipColor.Red);

        yield return StartCoroutine(StartGame(bData));

        // All 64 slots of the 8 by 8 board must hold chips before the swap, and 4 seconds after it
        // none may remain.
        var numChips = MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetSlots(true, false, false, true, false).Count();
        Check(numChips == 64);

        //TEST
        yield return StartCoroutine(SmartSwap(false, ChipColor.Multicolor));

        yield return new WaitForSeconds(4); //Make sure fall is done

        var numChipsNow = MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetSlots(true, false, false, true, false).Count();

        Info("M5+M5 " + numChipsNow + " chips remaining", Check(numChipsNow == 0));


        //clean up
        yield return StartCoroutine(EndGame());
        Complete();
    }

    IEnumerator Test_MTL()
    {
        Info("Testing MTL match");

        //Setup board
        var bData = CreateBoard(8,8,false,Tests.Fill.BLOCKS);
        Set(bData, 2,3, null, ChipColor.Red);
        Set(bData, 3,3, null, ChipColor.Blue);
        Set(bData, 4,3,"MTL",ChipColor.Red);
        Set(bData, 5,3, null, ChipColor.Red);

        yield return StartCoroutine(StartGame(bData));

        //TEST
        yield return StartCoroutine(SmartSwap (false, ChipColor.Multicolor));
        
        yield return new WaitForSeconds(.5f); //Make sure fall is done

        // Destroyed blocks are counted against a fixed 64, one per slot of the 8 by 8 board, not
        // against a count taken before the swap; 13 are expected.
        var numBlocks = 64;
        var numBlocksNow = MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetSlots (false, false, false, true, false).Count ((Slot slot) => slot.Block != null);

        int numBlocksDestroyed = numBlocks - numBlocksNow;
        Info (numBlocksDestroyed + " blocks were destroyed by MTL", Check (numBlocksDestroyed == 13));


        //clean up
        yield return StartCoroutine(EndGame());
        Complete();
    }

    IEnumerator Test_ReachSimpleTarget()
    {
        Info("Testing of reaching simple target with excess of moves");

        //Setup board
        var bd = CreateBoard(8, 8, true, Tests.Fill.NONE);
        // Fifty moves to collect 6 red chips, with the target expected to be reached within the
        // 15-second test length.
        bd.Level.Limitation = Limitation.Moves;
        bd.Level.MoveCount = 50;

        var target = new TargetData();
        target.Color = ChipColor.Red;
        target.Count = 6;
        bd.Targets.Add(target);

        //Setup test
        Tests.InParams.TimeLength = 15;
        
        //Test
        yield return StartCoroutine(StartGame(bd));
        yield return StartCoroutine(SmartSwap (true, ChipColor.Multicolor));

        Info ("Check if reached desire target", Check(MonoService<SessionAssistant>.Instance.CurrentSession.ReachedTheTarget));
        yield return StartCoroutine(EndGame());
        Complete();
    }
    
    IEnumerator Test_FailByMoveLimitation()
    {
        Info("Testing of failing to reach simple target due to lack of moves");

        //Setup board
        var bd = CreateBoard(8, 8, true, Tests.Fill.NONE);
        // Ten moves against a target of 100 red chips; the test expects the move limit to end the
        // level without reaching it.
        bd.Level.Limitation = Limitation.Moves;
        bd.Level.MoveCount = 10;

        var target = new TargetData();
        target.Color = ChipColor.Red;
        target.Count = 100;
        bd.Targets.Add(target);

        //Test
        yield return StartCoroutine(StartGame(bd));
        yield return StartCoroutine(SmartSwap (true, ChipColor.Multicolor));
        
        yield return Utils.WaitForRealSeconds (1.0f); // wait some time to popup to open
        // Declines the no-more-moves popup by clicking its No button; the result records whether
        // the dialog was found.
        bool dialogWasFound = UIDialogWrapper.GetDialogByName ("NoMoreMovesPopup").ClickButton ("No");
        yield return new WaitForSeconds (2.0f); // wait some time to event process
        
        Info ("Check if we were able to find and interact with dialog", Check (dialogWasFound));
        Info ("Check if we really didn't reach the target", Check(!MonoService<SessionAssistant>.Instance.CurrentSession.ReachedTheTarget));
        Info ("Check if we out of moves or time", Check(MonoService<SessionAssistant>.Instance.CurrentSession.OutOfLimit));
        // The moves made by SmartSwap must equal the 10 allowed.
        Info ("Check if specified moveCount equals to real count of moves. Allowed ["+bd.Level.MoveCount+"], actually ["+Tests.OutParams.MoveCountUsingSmartSwap+"]", Check(Tests.OutParams.MoveCountUsingSmartSwap == bd.Level.MoveCount));


        //tear down
        yield return StartCoroutine(EndGame());
        Complete();
    }
    
    IEnumerator Test_EndGameShuffle()
    {
        Info("Testing if shuffle succeeds and gets no errors");

        //Setup board
        var bd = CreateBoard(8, 8, true, Tests.Fill.BLOCKS);
        // Time limit with Duration 2 and a target of 100 red; row 3 gets red, blue, blue, red, red
        // from column 2 to 6.
        bd.Level.Limitation = Limitation.Time;
        bd.Level.Duration = 2;
        Set (bd, 2, 3, null, ChipColor.Red);
        Set (bd, 3, 3, null, ChipColor.Blue);
        Set (bd, 4, 3, null, ChipColor.Blue);
        Set (bd, 5, 3, null, ChipColor.Red);
        Set (bd, 6, 3, null, ChipColor.Red);

        var target = new TargetData();
        target.Color = ChipColor.Red;
        target.Count = 100;
        bd.Targets.Add(target);

        //Test
        yield return StartCoroutine(StartGame(bd));
        yield return StartCoroutine(WaitForSettle());

        int moveCount = board.FindMovesThatMatch (true).Count;
        // After settling, exactly one matching move must be available.
        Info ("got " + moveCount + " of 1 moves after shuffle", Check (moveCount == 1));

        //tear down
        yield return StartCoroutine(EndGame());
        Complete();
    }


    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Empty override so the base class's Update does not run.
    /// </summary>
    public override void Update()
    {
    }

    public override IEnumerator AutoPlay()
    {
        // Turns off ToolsMenu edit mode when one exists, before running the base auto-play.
        ToolsMenu t = (ToolsMenu)FindObjectOfType(typeof(ToolsMenu));
        if(t)
            t.EditMode(false);

        yield return StartCoroutine(base.AutoPlay());
    }
    #endregion
}
