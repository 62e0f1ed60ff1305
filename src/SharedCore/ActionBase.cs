namespace SharedCore
{
    /// <summary>
    /// The work of a Task: OnStart runs once when the task starts, then Update runs each frame
    /// until it returns true.
    /// </summary>
    public abstract class ActionBase
    {
        public virtual void OnStart(Task t)
        {
        }

        public abstract bool Update(Task t, double dt);
    }
}
