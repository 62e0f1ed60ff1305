/*
 * While enabled, this component registers itself as a settle blocker on every board that announces
 * it is about to settle, unless _blockSettlementFunc is set and returns false. Its pre-settle step
 * yields once and does nothing else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SharedCore;
using UnityEngine;

public class BoardWinCheckPreventer : MonoBehaviour, IBoardSettleBlocker
{
    protected Func<bool> _blockSettlementFunc;

    public int BlockingResolutionPriority
    {
        get
        {
            return -1000;
        }
    }

    protected void OnEnable()
    {
        Messenger.AddListener<Board>(Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
    }

    protected void OnDisable()
    {
        Messenger.RemoveListener<Board>(Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
    }

    protected void ReactToBoardAboutToSettle(Board board)
    {
        if (null == _blockSettlementFunc || _blockSettlementFunc())
        {
            board.RegisterSettleBlocker(this);
        }
    }

    public IEnumerator PerformPreSettleOperation()
    {
        yield return 0;
    }
}
