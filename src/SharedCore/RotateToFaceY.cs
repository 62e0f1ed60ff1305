/*
 * Task action that turns a transform about Y, from its starting yaw to a target yaw over duration
 * seconds, while keeping X and Z. It reports done once the elapsed time reaches duration.
 */
using UnityEngine;

namespace SharedCore
{
    public class RotateToFaceY : ActionBase
    {
        Transform self;
        Quaternion startingRotation;
        float angle;
        float duration;

        public RotateToFaceY(Transform self, float angleY, float duration)
        {
            this.self = self;
            this.angle = angleY;
            this.duration = duration;
        } 

        public override void OnStart(Task t)
        {
            startingRotation = self.rotation;

            // Raises the target to at least the start so the turn always runs toward increasing
            // yaw. From 350 to 10, the target becomes 370, giving a 20 degree turn through 0.
            if (angle < startingRotation.eulerAngles.y)
            {
                angle += 360;
            }
        }

        public override bool Update(Task t, double dt)
        {
            self.rotation = Quaternion.Euler(startingRotation.eulerAngles.x, Mathf.Lerp(startingRotation.eulerAngles.y, angle, (float)t.elapsed() / duration), startingRotation.eulerAngles.z);
            return t.elapsed() >= duration;
        }
    }
}
