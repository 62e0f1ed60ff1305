using System;

namespace SharedCore
{
    /// <summary>
    /// Holds its task (and the steps after it) while the condition is true.
    /// </summary>
    public class BlockWhile : ActionBase
    {
        readonly Func<bool> _condition;

        public BlockWhile(Func<bool> condition)
        {
            _condition = condition;
        }

        public override bool Update(Task t, double dt)
        {
            return !_condition();
        }
    }
}
