using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class SelectTargetMinigame
{
    /// <summary>
    /// One target per food eaten. The character takes off, then flies across the board once per
    /// row that holds targets (top row first, turning round between rows so each pass starts where
    /// the last ended), highlighting each target and the slots its mix effect reaches as it passes.
    /// It then drops back onto its start point, and every highlighted slot is crushed. The session
    /// stays paused throughout.
    /// </summary>
    IEnumerator StartMinigame()
    {
        yield return StartCoroutine(base.Activate());
        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = true;
        ResetSlotDamageRules();

        var targets = GetCandidates(_eaten);
        result[TARGET_SLOTS] = targets;

        if (targets.Count > 0)
        {
            _characterStartPosition = _tbchar.transform.position;
            var boardSlots = currentBoard.GetSlots(false, false, false, true).ToList();
            float leftX = boardSlots.Min(slot => slot.transform.position.x) - FlightEndpointsXOffset;
            float rightX = boardSlots.Max(slot => slot.transform.position.x) + FlightEndpointsXOffset;
            // The first pass starts on the side the character stands on.
            bool leftToRight = _characterStartPosition.x < (leftX + rightX) * 0.5f;

            yield return StartCoroutine(DoTakeOff(_characterStartPosition, _characterStartPosition + Vector3.up * TakeOffEndPointHeight, TakeOffDuration));
            yield return new WaitForSeconds(TakeoffLandPauseDuration);

            foreach (var row in targets.GroupBy(slot => slot.Y).OrderBy(group => group.Key))
            {
                float rowY = row.First().transform.position.y;
                var start = new Vector3(leftToRight ? leftX : rightX, rowY, _characterStartPosition.z);
                var end = new Vector3(leftToRight ? rightX : leftX, rowY, _characterStartPosition.z);
                // The model faces left to right; it is turned round for passes the other way.
                if (rotated == leftToRight && _tbchar)
                {
                    _tbchar.transform.Rotate(0, 180, 0);
                    rotated = !rotated;
                }
                yield return StartCoroutine(DoFlyBy(row, start, end, LandingDuration));
                yield return new WaitForSeconds(PauseDurationBetweenFlybys);
                leftToRight = !leftToRight;
            }

            if (rotated && _tbchar)
            {
                _tbchar.transform.Rotate(0, 180, 0);
                rotated = false;
            }
            yield return new WaitForSeconds(TakeoffLandPauseDuration);
            yield return StartCoroutine(DoLanding(_characterStartPosition + Vector3.up * LandingStartHeight, _characterStartPosition, LandingDuration));

            var crushed = _affectedSlotsFX.Where(slot => slot).ToList();
            MonoService<ScoreAssistant>.Instance.SetChipsScore(crushed, MonoService<ScoreAssistant>.Instance.ChipBaseScoreOnClearance, _tbchar.FavoriteColor);
            foreach (var slot in crushed)
            {
                ChangeSuperFoodIfNeed(slot);
                slot.CrushSlot(false, false, true, false);
            }
        }

        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = false;
    }
}
