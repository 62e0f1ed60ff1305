/*
 * Tutorial step that moves a hand indicator back and forth between two board chips until the
 * player moves, a play or edit-mode message arrives, or a chip goes away. Run looks up the two
 * slots, highlights them when the darkener is active and restricts movement to them. It then runs
 * Swap either blocking or in the background. Swap raises TutorialActive and allows swipes, loops
 * the animation, then broadcasts TutorialStepDone. It waits for the board and characters to settle
 * before lowering TutorialActive again. PlayListener ends the loop through a shared cancel flag.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public class SwapHandBehaviour : ScenarioBehaviour
{
    public Transform swap;
    public Animator animator;

    /// <summary>
    /// Set by PlayListener and cleared at the start of each Run.
    /// </summary>
    private bool cancelSwapping;

    public float swapIndicationSpeed = 0.5f;
    public float waitBeforeSwapTween = 0.25f;
    public float delayBetweenCycles = 0.5f;
    public float mixCurveStrength = 2.0f;
    /// <summary>
    /// Time given to the animator to finish after "Active" is turned off for the last time.
    /// </summary>
    private float waitBeforeDisable = 0.25f;

    public virtual void Start()
    {
        swap.gameObject.SetActive(false);
    }

    public void OnEnable()
    {
        // Both boolean messages go to the same listener, which ignores the value and only cancels.
        Messenger.AddListener<bool>(SessionAssistant.Events.IsPlaying, PlayListener);
        Messenger.AddListener("HideCutScene", this.OnHideCutScene);
        Messenger.AddListener<bool>("EditMode", PlayListener);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener<bool>(SessionAssistant.Events.IsPlaying, PlayListener);
        Messenger.RemoveListener("HideCutScene", this.OnHideCutScene);
        Messenger.RemoveListener<bool>("EditMode", PlayListener);
    }

    public void OnHideCutScene()
    {
        swap.gameObject.SetActive(false);
    }

    public override IEnumerator Run(ScenarioData input)
    {
        // The flag is reset so that a cancellation from an earlier step does not end this one at
        // once.
        cancelSwapping = false;
        gameObject.SetActive(true);
        var data = input as SwapHandData;
        var s1 = this.cutSceneManager.Board[data.coordinate1.x, data.coordinate1.y];
        var s2 = this.cutSceneManager.Board[data.coordinate2.x, data.coordinate2.y];
        // If either slot or chip is missing, or the cut scene was skipped, no swap runs and the
        // else branch logs.
        if (s1 && s2 && s1.Chip && s2.Chip && !cutSceneManager.skipped)
        {
            if (Darkener.m.IsActive)
            {
                Darkener.m.hiLightObject(s1.gameObject);
                Darkener.m.hiLightObject(s2.gameObject);
            }
            MonoService<AnimationAssistant>.Instance.RestrictMovement(new Slot[]{s1, s2});
            // When blockNextStep is true the caller waits for the whole swap, including the settle
            // wait. Otherwise Run returns at once while the swap keeps going.
            if (data.blockNextStep)
                yield return StartCoroutine(this.Swap(s1.Chip.transform, s2.Chip.transform));
            else
                StartCoroutine(this.Swap(s1.Chip.transform, s2.Chip.transform));
        }
        else Debug.LogError("Failed to set Swap Hand on slots: [" + data.coordinate1 + "][" + data.coordinate2 + "]");
    }

    /// <summary>
    /// LastMovementId staying equal to the value captured at the start of Swap means no move has
    /// been made yet.
    /// </summary>
    private bool StillSwapping(int lastMovement, Transform swapObjectA, Transform swapObjectB)
    {
        return !cancelSwapping &&
        lastMovement == SessionAssistant.Instance.CurrentSession.LastMovementId &&
        swapObjectA && swapObjectB &&
        swapObjectA.gameObject.activeSelf &&
        swapObjectB.gameObject.activeSelf;
    }

    private IEnumerator Swap(Transform swapObjectA, Transform swapObjectB)
    {
        CutSceneManager.TutorialActive++;
        CutSceneManager.SwipesAllowedDuringTutorial = true;
        swap.gameObject.SetActive(true);
        int lastMovement = SessionAssistant.Instance.CurrentSession.LastMovementId;
        var active = false;
        // Each pass is one cycle: show the hand at A, pause, glide to B, then pause again.
        while (StillSwapping(lastMovement, swapObjectA, swapObjectB))
        {
            active = true;
            swap.position = swapObjectA.position;
            this.animator.SetBool("Active", true);
            yield return new WaitForSeconds(this.waitBeforeSwapTween);
            float time = 0;
            // time goes from 0 to 1 at swapIndicationSpeed per unscaled second. With 0.5 the glide
            // takes about 2 s whatever Time.timeScale is, and it is eased by MixInOut with
            // mixCurveStrength.
            while (time < 1 && StillSwapping(lastMovement, swapObjectA, swapObjectB))
            {
                swap.position = Vector3.Lerp(swapObjectA.position, swapObjectB.position, SharedCore.MathExtensions.MixInOut(0f, 1f, time, this.mixCurveStrength));
                time += Time.unscaledDeltaTime * this.swapIndicationSpeed;
                yield return 0;
            }
            // Only a completed glide snaps to B and turns "Active" off. If it was interrupted,
            // active stays true and the cleanup below turns the animator off.
            if (StillSwapping(lastMovement, swapObjectA, swapObjectB))
            {
                swap.position = swapObjectB.position;
                this.animator.SetBool("Active", false);
                active = false;
                yield return new WaitForSeconds(this.delayBetweenCycles);
            }
        }
        if (active)
        {
            this.animator.SetBool("Active", false);
            yield return new WaitForSeconds(this.waitBeforeDisable);
        }
        swap.gameObject.SetActive(false);
        Messenger.Broadcast("TutorialStepDone");
        CutSceneManager.SwipesAllowedDuringTutorial = false;
        // Skipped when there is no current session. Otherwise it waits until the board is settled,
        // the character is not busy, no settle blockers are active and no accessory is in flight,
        // or until SessionAssistant is gone.
        if (SessionAssistant.Instance.CurrentSession != null)
            yield return StartCoroutine(Utils.WaitFor(
                () => MonoService<SessionAssistant>.Instance == null ||
                SessionAssistant.Instance.CurrentSession.Board.GetIsSettled() &&
                !TBSessionAssistant.Instance.CharacterBusy &&
                !Board.Active.SettleBlockersActive &&
                CharacterAccessory.InFlight == 0, 0.1f));
        // Balances the increment at the start of Swap, which only happens after the settle wait.
        CutSceneManager.TutorialActive--;

    }

    /// <summary>
    /// Ends the current swap at the next check of StillSwapping.
    /// </summary>
    private void PlayListener(bool isPlaying)
    {
        cancelSwapping = true;
    }
}
