/*
 * Moves a map avatar along the avatar region's Bezier spline between level positions. Levels map
 * to every third control point, and a control point index becomes a spline progress value from 0
 * to 1. Walk checks that the region, its first level and the spline exist, then wraps a WalkTask
 * in a Task. The task's OnStart computes start and end progress, and each Update advances progress
 * using a velocity curve, places the avatar and plays alternating footstep sounds until the end is
 * reached. SetAvatarTolevel places the avatar at once without a task.
 */
using UnityEngine;
using SharedCore;

public class AvatarSplineWalker : MonoBehaviour
{
    public SplineWalkerMode mode;

    public BezierSpline Spline
    {
        get { return MapAvatarsAssistant.AvatarRegion.AvatarSpline; }
    }

    int ClampSplinePoint(int level)
    {
        return Mathf.Clamp(level, 0, Spline.ControlPointCount - 1);
    }

    int IndexToSplinePoint(int i)
    {
        // Level 1 maps to control point 0, level 2 to 3 and level 3 to 6; any level at or below 1
        // gives 0, so the result is never negative.
        int splineIndex = (i - 1) * 3;
        if (splineIndex < 0)
            splineIndex = 0;
        return splineIndex;
    }

    float IndexSplineToProgress(int splineIndex)
    {
        // Divides by the last control point index: with 10 control points, index 3 gives 3 / 9 ≈
        // 0.333 and index 9 gives 1.
        return splineIndex / ( (float)(Spline.ControlPointCount - 1)) ; // Spline start from an invisible point thats why we decrease by 1
    }


	// Walk to level
    public Task Walk(int levelFrom, int levelTo, float tduration, System.Action onSuccess = null, System.Action onFail = null)
    {
        // Both failure paths return a Task named "No Walk" without a WalkTask, so callers still
        // get a Task to handle.
        if (!MapAvatarsAssistant.AvatarRegion || !MapAvatarsAssistant.AvatarRegion.GetFirstLevel())
        {
            Debug.LogError(" RegionLinks.AvatarRegion " + (MapAvatarsAssistant.AvatarRegion == null) +
                " RegionLinks.AvatarRegion.GetFirstLevel() " + (MapAvatarsAssistant.AvatarRegion ? (MapAvatarsAssistant.AvatarRegion.GetFirstLevel() == null).ToString() : null));
            return new Task("No Walk");
        }
        if (!Spline || Spline.ControlPointCount == 0)
        {
            Debug.LogError("[AvatarSplineWalker] Spline == "+Spline+" "+ (Spline ? Spline.ControlPointCount : -1));
            return new Task("No Walk");
        }
        return new Task("PerformSplineWalk", new WalkTask(this, levelFrom, levelTo, tduration));
    }

    public void SetAvatarTolevel(int level)
    {
        // Turns an absolute level id into a 1-based position inside the region: with a first level
        // id of 20, level 22 becomes 3, which maps to control point 6.
        level = level - MapAvatarsAssistant.AvatarRegion.GetFirstLevel().Level_id + 1;

        int splineIndex = this.IndexToSplinePoint(level);
        float progress = this.IndexSplineToProgress(splineIndex);

        Vector3 result = this.Spline.GetPoint(progress);
        this.transform.localPosition = result;
    }


    /// <summary>
    /// Runs one walk as a Task action: OnStart sets up the progress bounds, and Update returns true
    /// once the walk is over.
    /// </summary>
    class WalkTask : ActionBase
    {
        private int levelFrom;
        private int levelTo;
        private float duration;
        private AvatarSplineWalker walker;

        private int indexFrom;
        private int indexTo;

        private float progressStart;
        private float progressCurrent;
        private float progressEnd;
        private float distance;
        Vector3 positionFrom;
        Vector3 positionCurrent;

        /// <summary>
        /// The timer starts just above zero, so the first footstep, a right one, plays on the first
        /// update; later steps follow every 0.3 seconds.
        /// </summary>
        float footStepTimer = 0.01f;
        float footStepInterval = 0.3f;
        bool rightFoot = true;

        public WalkTask(AvatarSplineWalker walker, int levelFrom, int levelTo, float duration)
        {
            this.walker = walker;
            this.levelFrom = levelFrom;
            this.levelTo = levelTo;
            this.duration = duration;
        }

        public override void OnStart(SharedCore.Task t)
        {
            if (!walker.gameObject.activeInHierarchy)
            {
                Debug.LogError("Avatar walk was called on inactive object");
                // Both progress fields are still 0 here, so Update sees them as equal and finishes
                // at once without moving the avatar.
                progressStart = progressEnd;
                return;
            }


            int firstLevel = MapAvatarsAssistant.AvatarRegion.GetFirstLevel().Level_id;
            // Same absolute-to-region conversion as SetAvatarTolevel.
            levelFrom = levelFrom - firstLevel + 1;
            levelTo = levelTo - firstLevel + 1;

            indexFrom = walker.IndexToSplinePoint(levelFrom);
            indexTo = walker.IndexToSplinePoint(levelTo);

            if (indexTo < 0)
            {
                progressStart = progressEnd;
                return;
            }

            // Clamping keeps both indices within the control points, so a target beyond the last
            // level stops at the spline's end.
            if (indexFrom < 0 || indexFrom >= walker.Spline.ControlPointCount)
            {
                indexFrom = walker.ClampSplinePoint(indexFrom);
            }

            if (indexTo >= walker.Spline.ControlPointCount)
            {
                indexTo = walker.ClampSplinePoint(indexTo);
            }

            positionFrom = walker.Spline.GetControlPoint(indexFrom);
            positionCurrent = positionFrom;
            progressStart = walker.IndexSplineToProgress(indexFrom);
            progressCurrent = progressStart;
            progressEnd = walker.IndexSplineToProgress(indexTo);

            walker.transform.localPosition = walker.Spline.GetPoint(progressStart);

            // distance is negative when walking to an earlier level and zero when start and end
            // coincide; in the zero case Update stops before dividing by it.
            distance = progressEnd - progressStart;
        }

        void updateFootstepSounds()
        {
            if (footStepTimer > 0)
            {
                footStepTimer -= Time.deltaTime;
                
                if (footStepTimer <= 0)
                {

                    float pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                    string sound = "sfx_map_avatar_walk_left";
                    if (rightFoot)
                    {
                        sound = "sfx_map_avatar_walk_right";
                    }

                    MonoService<AudioAssistant>.Instance.ShotHandle(sound, 0.6f, 5, pitch);
                    rightFoot = !rightFoot;
                    footStepTimer = footStepInterval;
                }
            }
        }

        public override bool Update(SharedCore.Task t, double dt)
        {
            if (progressStart == progressEnd)
                return true;

            // Fraction of the walk already covered, 0 at the start and 1 at the end, used as input
            // to the velocity curve.
            var progress = (progressCurrent - progressStart) / distance;
            var progressVelocity = MapTiming.Instance.AvatarMovingVelocity.Evaluate(progress);
            updateFootstepSounds();

            // Lerp with 0.5 adds half the step, so progress grows by dt * (1 + curve value) / (2 *
            // duration): with dt 0.02, curve value 1 and duration 2, that is 0.01 per update.
            // duration therefore sets the speed along the whole spline, not the length of this
            // walk.
            progressCurrent = Mathf.Lerp(progressCurrent, progressCurrent + ( (float)dt + ( (float)dt * progressVelocity)) / duration, .5f);

            // In Once mode an overshoot snaps the avatar to the exact end point; in other modes
            // the task ends with the avatar at its last in-range position. A walk to an earlier
            // level passes this check on its first update.
            if ( progressCurrent > progressEnd )
            {
                if (walker.mode == SplineWalkerMode.Once)
                {
                    progressCurrent = progressEnd;
                    positionCurrent = walker.Spline.GetPoint(progressCurrent);
                    walker.transform.localPosition = positionCurrent;
                }
                return true;
            }

            positionCurrent = walker.Spline.GetPoint(progressCurrent);
            walker.transform.localPosition = positionCurrent;

            // Only exact equality can make this true, since a larger value already returned above.
            return progressCurrent >= progressEnd;
        }

    }
}
