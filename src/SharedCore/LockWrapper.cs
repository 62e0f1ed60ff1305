using System.Collections.Generic;

namespace SharedCore
{
    /// <summary>
    /// Named locks that other code polls with Locked (map input, avatar movement ...). Each Lock
    /// is undone by one Unlock; a key stays locked while any holder keeps it. Messenger hears
    /// "LockWrapper.Lock" with the key when it becomes locked and "UnlockWrapper.Lock" when it is
    /// free again. As a task action it holds its keys from the task's start until the task and
    /// all its children finish or are cancelled.
    /// </summary>
    public class LockWrapper : ActionBase
    {
        static readonly Dictionary<string, int> Holds = new Dictionary<string, int>();

        readonly List<string> _keys;
        bool _holding;

        public LockWrapper(string key) : this(new List<string> { key })
        {
        }

        public LockWrapper(List<string> keys)
        {
            _keys = keys;
        }

        public static bool Locked(string key)
        {
            int count;
            return Holds.TryGetValue(key, out count) && count > 0;
        }

        public static void Lock(string key)
        {
            int count;
            Holds.TryGetValue(key, out count);
            Holds[key] = count + 1;
            if (count == 0)
            {
                Messenger.Broadcast("LockWrapper.Lock", key);
            }
        }

        /// <summary>Undoes one Lock; an Unlock of a free key does nothing.</summary>
        public static void Unlock(string key)
        {
            int count;
            if (!Holds.TryGetValue(key, out count) || count == 0)
                return;
            Holds[key] = count - 1;
            if (count == 1)
            {
                Messenger.Broadcast("UnlockWrapper.Lock", key);
            }
        }

        public override void OnStart(Task t)
        {
            _holding = true;
            foreach (var key in _keys)
            {
                Lock(key);
            }
            t.onFinishAll += Release;
            t.onCancel += Release;
        }

        void Release(Task t)
        {
            if (!_holding)
                return;
            _holding = false;
            foreach (var key in _keys)
            {
                Unlock(key);
            }
        }

        public override bool Update(Task t, double dt)
        {
            return true;
        }
    }
}
