/*
 * Draws a three-segment star meter for the current level. On enable it sizes the segments so the
 * bar splits at the one- and two-star scores taken as fractions of the three-star score, and
 * places the first two star icons at those splits. Each frame it compares the counter's shown
 * score with the last one seen. It fires each star's animator and sound once when its threshold is
 * crossed, and fills each segment over its own score range.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBar : MonoBehaviour
{
    // the meter background
    public Image meter1;
    public Image meter2;
    public Image meter3;

    // star icon image
    public GameObject star1;
    public GameObject star2;
    public GameObject star3;

    private float target;

    private float firstPercentThreshold;
    private float secondPercentThreshold;

    public ScoreCounter counter;

    private int previousScoreVisual = -1;
    
    protected virtual void OnEnable()
    {
        // Reset so the first update fills the meters, and any threshold already met animates its
        // star.
        previousScoreVisual = -1;

        if (!MonoService<SessionAssistant>.HasInstance() ||
            MonoService<SessionAssistant>.Instance.CurrentSession == null)
        {
            return;
        }

        counter.Initialize();

        int target2 = MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.ThreeStarScore;
        // A three-star score of 0 is treated as 1 so the fractions below never divide by zero.
        if (target2 == 0)
            target2 = 1;

        // Example: TargetScore 1000, TwoStarScore 2000 and ThreeStarScore 4000 give thresholds
        // 0.25 and 0.5.
        firstPercentThreshold = (float)(MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.TargetScore) / (float)target2;
        secondPercentThreshold = (float)(MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.TwoStarScore) / (float)target2;
        
        Vector3[] corners = new Vector3[4]; // bot left, top left, top right, bot right

        RectTransform bar1 = meter1.GetComponent<RectTransform>();
        RectTransform bar2 = meter2.GetComponent<RectTransform>();
        RectTransform bar3 = meter3.GetComponent<RectTransform>();

        // The total width runs from the first segment's top-left corner to the third segment's
        // bottom-right corner, in world space.
        bar3.GetWorldCorners(corners);
        float rightX = corners[3].x;

        bar1.GetWorldCorners(corners);
        float leftX = corners[1].x; 

        float totalWidth = rightX - leftX;
        
        float firstBarWorldWidth = firstPercentThreshold * totalWidth;
        float secondBarWorldWidth = (secondPercentThreshold - firstPercentThreshold) * totalWidth;

        // World widths are divided by meter3's world x scale to get sizes; with a total of 800 and
        // thresholds of 0.25 and 0.5, the segments get 200, 200 and 400.
        bar1.SetSize(new Vector2(firstBarWorldWidth / meter3.transform.lossyScale.x, bar1.rect.height));
        
        // The second segment and the first star sit where the first segment ends; the second star
        // sits where the second segment ends.
        bar2.SetPositionX(leftX + firstBarWorldWidth);
        bar2.SetSize(new Vector2(secondBarWorldWidth / meter3.transform.lossyScale.x, bar2.rect.height));
        
        bar3.SetSize(new Vector2((1f - secondPercentThreshold) * totalWidth / meter3.transform.lossyScale.x, bar3.rect.height));
        
        star1.transform.SetPositionX(leftX + firstBarWorldWidth);
        star2.transform.SetPositionX(leftX + firstBarWorldWidth + secondBarWorldWidth);
        
        UpdateImplementation();

        // Animators are marked initialized only after the first fill, so their state already
        // matches the current score.
        star1.GetComponent<Animator>().SetBool("Initialized", true);
        star2.GetComponent<Animator>().SetBool("Initialized", true);
        star3.GetComponent<Animator>().SetBool("Initialized", true);
    }

    void Update()
    {
        UpdateImplementation();
    }
    
    void UpdateImplementation()
    {
        if (MonoService<SessionAssistant>.Instance.CurrentSession == null || MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel == null)
            return;

        // Work is done only when the shown score changes, and previousScoreVisual is updated at
        // the end of this block.
        if (counter.CurrentScoreVisual != previousScoreVisual)
        {
            string sfxName = "sfx_star_meter_stars_earn";

            int target = MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.TargetScore;
            int target2 = MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.TwoStarScore;
            int target3 = MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.ThreeStarScore;

            float lessThanStart;

            lessThanStart = (float)target3 / (float)counter.CurrentScoreVisual;
            // star 1, target reach
            if (previousScoreVisual < target && counter.CurrentScoreVisual >= target)
            {
                star1.GetComponent<Animator>().SetBool("ScoreThresholdReached", true);

                MonoService<AudioAssistant>.Instance.ShotDelay(sfxName, 0.05f, 1f, 1);
            }
            // star 2
            if (previousScoreVisual < target2 && counter.CurrentScoreVisual >= target2)
            {
                star2.GetComponent<Animator>().SetBool("ScoreThresholdReached", true);

                MonoService<AudioAssistant>.Instance.ShotDelay(sfxName, 0.05f, 1f, 1);
            }
            // star 3
            if (previousScoreVisual < target3 && counter.CurrentScoreVisual >= target3)
            {
                star3.GetComponent<Animator>().SetBool("ScoreThresholdReached", true);

                MonoService<AudioAssistant>.Instance.ShotDelay(sfxName, 0.05f, 1f, 1);
            }

            // Each segment fills over its own range, and Max(...,1) guards ranges of zero width.
            // With 1000/2000/4000 and a shown score of 2500, the fills are 1, 1 and 500/2000 =
            // 0.25.
            meter1.fillAmount = Mathf.Clamp01((float)Mathf.Min(counter.CurrentScoreVisual, target) / (float)Mathf.Max(target, 1));
            meter2.fillAmount = Mathf.Clamp01((float)Mathf.Max(Mathf.Min(counter.CurrentScoreVisual - target, target2 - target), 0) / (float)Mathf.Max(target2 - target, 1));
            meter3.fillAmount = Mathf.Clamp01((float)Mathf.Max(Mathf.Min(counter.CurrentScoreVisual - target2, target3 - target2), 0) / (float)Mathf.Max(target3 - target2, 1));

            previousScoreVisual = counter.CurrentScoreVisual;
        }

	}
}
