/*
 * Holds player and AI head sprites for several moods, a progress bar image, and static jam
 * counters plus a turn flag shared by every instance. The coroutine started on enable ends
 * immediately, and OnDisable stops any running coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DuelTargetPanel : MonoBehaviour
{
    public static int jamAcount;

    public static int jamBcount;

    public Image playerHead;

    public Image aiHead;

    public Sprite playerAngry;

    public Sprite playerNeutral;

    public Sprite playerHappy;

    public Sprite aiAngry;

    public Sprite aiNeutral;

    public Sprite aiHappy;

    public Sprite aiSad;

    public Image progressBar;

    public static bool playerTurn = true;

    private void OnEnable()
    {
        StartCoroutine(UpdateRoutine());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator UpdateRoutine()
    {
        yield break;
    }
}
