/*
 * Keeps this object's Animator and another Animator in step on layer 0. When both are in their
 * named states and their normalized times differ by more than 0.03, it restarts both states from
 * the beginning. It runs once on Start and, when tryOften is set, every eighth frame after that.
 * Setup is retried on later calls until all references and state names are present.
 */
using UnityEngine;

/// <summary>
/// Syncs the animation state of two animators that would otherwise be animating on their own
/// </summary>
public class SyncAnimationTime : MonoBehaviour
{
    public Animator otherAnimatingObject;
    public string myStateName = string.Empty;
    public string otherStateName = string.Empty;
    int    myStateHash = -2; // state is unintialized
    int    theirStateHash = -1; // state is invalid
    /// <summary>
    /// Turns on polling every eighth frame. Setup turns it off when references or state names are
    /// missing.
    /// </summary>
    public bool tryOften = false;

    private Animator myAnim = null;
    private bool setupDone = false;

    void Start()
    {
        Setup();

        if (setupDone)
            TrySyncAnimations();
    }

    /// <summary>
    /// If the other animator, this object's Animator, or either state name is missing, setupDone
    /// stays false. Each later TrySyncAnimations call then retries.
    /// </summary>
    void Setup()
    {
        myAnim = GetComponent<Animator>();
        if((otherAnimatingObject==null || myAnim==null || string.IsNullOrEmpty(myStateName) || string.IsNullOrEmpty(otherStateName)))
        {
            tryOften = false;
            return;
        }
        myStateHash = Animator.StringToHash(myStateName);
        theirStateHash = Animator.StringToHash(otherStateName);
        setupDone = true;
    }

    void Update()
    {
        //every so many frames... sync states
        if(tryOften && ((Time.frameCount & 7) == 0))
        {
            TrySyncAnimations();
        }
    }

    public void TrySyncAnimations(bool disableTryOftenOnSync = false)
    {
        if (!setupDone) // setup hasn't been done yet, try again now
        {
            Setup();
            if (!setupDone)
                return;
        }

        // Does nothing while the other object is inactive in the hierarchy.
        if(otherAnimatingObject.gameObject.activeInHierarchy)
        {
       
            AnimatorStateInfo st = myAnim.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo ot = otherAnimatingObject.GetCurrentAnimatorStateInfo(0);

            if(st.shortNameHash == myStateHash && ot.shortNameHash == theirStateHash)
            {
                float val = (ot.normalizedTime - st.normalizedTime);

                // For example, times of 0.50 and 0.46 differ by 0.04, so both animators restart at
                // time 0. A difference of 0.02 is left alone.
                if (Mathf.Abs(val) > 0.030f)
                {
                    myAnim.Play(myStateName, 0, 0.0f);
                    otherAnimatingObject.Play(otherStateName, 0, 0.0f);
                    if(disableTryOftenOnSync)
                        tryOften = false;
                }
            }
        }
    }
}
