namespace SharedCore
{
    /// <summary>
    /// Holds its task for a number of seconds of task time.
    /// </summary>
    public class BlockForSeconds : ActionBase
    {
        readonly float _seconds;

        public BlockForSeconds(float seconds)
        {
            _seconds = seconds;
        }

        public override bool Update(Task t, double dt)
        {
            return t.localElapsed() >= _seconds;
        }
    }
}
