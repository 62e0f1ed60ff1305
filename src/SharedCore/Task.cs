using System;
using System.Collections.Generic;
using UnityEngine;

namespace SharedCore
{
    /// <summary>
    /// A step of a task tree advanced by update(dt). A task starts (onStart, then its action's
    /// OnStart), updates its action until the action reports done, then runs its children: the
    /// "then" children one after another, the "also" children alongside them. It is finished once
    /// its action and all its children are done (onFinishAll). A child that is cancelled or throws
    /// cancels its parent too, and with it every later step, up to the chain's root; a root only
    /// drops that chain. Finished children leave the tree unless made with
    /// autoDeactivateOnFinished false.
    /// </summary>
    public class Task
    {
        /// <summary>Input lock held while a task made with lockInput runs.</summary>
        public const string InputLockKey = "DisableInput";

        /// <summary>The tree that tasks made with makeCurrent join (set by RootTask).</summary>
        public static Task current;

        public TaskCallback onStart;
        public TaskCallback onFinishAll;
        public TaskCallback onCancel;
        /// <summary>Called with the failing task for an exception in it or in any task below.</summary>
        public TaskExceptionCallback onException;

        readonly string _name;
        readonly ActionBase _action;
        readonly List<Task> _sequence = new List<Task>();
        readonly List<Task> _parallel = new List<Task>();
        Task _parent;
        Task _recent;
        bool _runAtTimeZero;
        bool _lockInput;
        bool _recentTask = true;
        bool _autoDeactivate = true;
        bool _quiet = true;
        bool _canDrop;
        bool _started, _actionDone, _canceled, _finishFired, _locked;
        double _elapsed, _localElapsed;

        public Task(string name) : this(name, (ActionBase)null)
        {
        }

        public Task(ActionBase action, bool runAtTimeZero = false, bool makeCurrent = false) : this(null, action, runAtTimeZero, makeCurrent)
        {
        }

        /// <param name="runAtTimeZero">The action's first Update runs when the task starts, not a frame later.</param>
        /// <param name="makeCurrent">The task joins the current tree at once (moved if later added elsewhere).</param>
        public Task(string name, ActionBase action, bool runAtTimeZero = false, bool makeCurrent = false)
        {
            _name = name ?? (action != null ? action.GetType().Name : "Task");
            _action = action;
            _runAtTimeZero = runAtTimeZero;
            if (makeCurrent && current != null && current != this)
            {
                current.also(this);
            }
        }

        public Task(string name, TaskAction action, bool runAtTimeZero = false, bool makeCurrent = false, bool lockInput = false, bool recentTask = true)
            : this(name, new Call(action), runAtTimeZero, makeCurrent)
        {
            _lockInput = lockInput;
            _recentTask = recentTask;
        }

        /// <param name="lockInput">Holds the InputLockKey lock while the task runs.</param>
        /// <param name="recentTask">Becomes its parent's recent() when added.</param>
        /// <param name="autoDeactivateOnFinished">Leaves its parent once finished.</param>
        public Task(string name, bool lockInput, bool recentTask, bool autoDeactivateOnFinished) : this(name)
        {
            _lockInput = lockInput;
            _recentTask = recentTask;
            _autoDeactivate = autoDeactivateOnFinished;
        }

        /// <param name="quiet">When false, the task logs its start, finish and cancel.</param>
        /// <param name="canDrop">When true, its cancel or failure drops only this task, not its parent.</param>
        public Task(string name, bool quiet, bool canDrop) : this(name)
        {
            _quiet = quiet;
            _canDrop = canDrop;
        }

        #region Building

        public Task then(Task task)
        {
            Add(task, _sequence, _sequence.Count);
            return this;
        }

        public Task then(ActionBase action, bool runAtTimeZero = false)
        {
            return then(new Task(null, action, runAtTimeZero));
        }

        public Task then(string name, ActionBase action, bool runAtTimeZero = false)
        {
            return then(new Task(name, action, runAtTimeZero));
        }

        public Task then(string name, TaskAction action, bool runAtTimeZero = false)
        {
            return then(new Task(name, action, runAtTimeZero));
        }

        /// <summary>A named step with no action: a marker other steps can be placed under or before.</summary>
        public Task then(string name, bool runAtTimeZero = false)
        {
            return then(new Task(name, (ActionBase)null, runAtTimeZero));
        }

        public Task also(Task task)
        {
            Add(task, _parallel, _parallel.Count);
            return this;
        }

        public Task also(string name, TaskAction action, bool lockInput = false)
        {
            return also(new Task(name, action, lockInput: lockInput));
        }

        public Task also(string name, bool lockInput = false, bool recentTask = true)
        {
            return also(new Task(name, lockInput, recentTask, true));
        }

        /// <summary>Queues the task just before this task's child step of that name (at the end when there is none).</summary>
        public Task before(string name, Task task)
        {
            int index = _sequence.FindIndex(c => c._name == name && !c.finished());
            Add(task, _sequence, index < 0 ? _sequence.Count : index);
            return this;
        }

        /// <summary>Queues the task as this task's next step, ahead of the steps already queued.</summary>
        public Task now(Task task)
        {
            int index = _sequence.FindIndex(c => !c.finished());
            Add(task, _sequence, index < 0 ? _sequence.Count : index);
            return this;
        }

        /// <summary>The child added last (this task when it has none).</summary>
        public Task recent()
        {
            return _recent ?? this;
        }

        /// <summary>The first unfinished task of that name below this one, depth first; with create, a new named step
        /// queued on this task when there is none.</summary>
        public Task getDeep(string name, bool create = false)
        {
            var found = Find(name);
            if (found == null && create)
            {
                then(name, true);
                found = _sequence[_sequence.Count - 1];
            }
            return found;
        }

        Task Find(string name)
        {
            foreach (var child in Children())
            {
                if (child.finished())
                    continue;
                if (child._name == name)
                    return child;
                var deeper = child.Find(name);
                if (deeper != null)
                    return deeper;
            }
            return null;
        }

        void Add(Task task, List<Task> list, int index)
        {
            if (task._parent != null)
            {
                task._parent.Remove(task);
            }
            task._parent = this;
            list.Insert(index, task);
            if (task._recentTask)
            {
                _recent = task;
            }
            // A task that had run out of work takes up the new step.
            _finishFired = false;
        }

        void Remove(Task task)
        {
            _sequence.Remove(task);
            _parallel.Remove(task);
            if (_recent == task)
            {
                _recent = null;
            }
        }

        List<Task> Children()
        {
            var all = new List<Task>(_sequence);
            all.AddRange(_parallel);
            return all;
        }

        #endregion

        #region State

        /// <summary>True when no child step is waiting or running.</summary>
        public bool empty()
        {
            return !Children().Exists(c => !c.finished());
        }

        /// <summary>True once cancelled, or once started with its action and children done.</summary>
        public bool finished()
        {
            return _canceled || (_actionDone && empty());
        }

        /// <summary>Seconds since the task started.</summary>
        public double elapsed()
        {
            return _elapsed;
        }

        /// <summary>Seconds the task's own action has been updated for.</summary>
        public double localElapsed()
        {
            return _localElapsed;
        }

        #endregion

        #region Running

        public void update(double dt)
        {
            if (_canceled)
                return;
            if (!_started)
            {
                Begin();
            }
            else
            {
                _elapsed += dt;
                if (!_actionDone)
                {
                    Step(dt);
                }
            }

            if (_canceled || !_actionDone)
                return;

            foreach (var child in _parallel.ToArray())
            {
                RunChild(child, dt);
                if (_canceled)
                    return;
            }

            // A step that finishes lets the next one start in the same frame, at its time zero.
            Task head;
            while ((head = _sequence.Find(c => !c.finished())) != null)
            {
                RunChild(head, dt);
                if (_canceled || !head.finished())
                    break;
            }

            if (!_finishFired && empty())
            {
                _finishFired = true;
                Release();
                Report("finished");
                Invoke(onFinishAll);
            }
        }

        void RunChild(Task child, double dt)
        {
            child.update(child._started ? dt : 0);
            if (child._parent == this && child.finished() && child._autoDeactivate)
            {
                Remove(child);
            }
        }

        void Begin()
        {
            _started = true;
            Report("started");
            if (_lockInput)
            {
                _locked = true;
                LockWrapper.Lock(InputLockKey);
            }
            Invoke(onStart);
            if (_canceled)
                return;
            try
            {
                if (_action != null)
                {
                    _action.OnStart(this);
                }
            }
            catch (Exception e)
            {
                Fail(e);
                return;
            }
            if (_action == null)
            {
                _actionDone = true;
            }
            else if (_runAtTimeZero)
            {
                Step(0);
            }
        }

        void Step(double dt)
        {
            _localElapsed += dt;
            try
            {
                _actionDone = _action.Update(this, dt);
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        void Invoke(TaskCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback(this);
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        void Fail(Exception e)
        {
            bool handled = false;
            for (var t = this; t != null; t = t._parent)
            {
                if (t.onException != null)
                {
                    handled = true;
                    t.onException(this, e);
                }
            }
            if (!handled)
            {
                Debug.LogException(e);
            }
            cancel();
        }

        /// <summary>Cancels this task and everything below it; a chain's root only drops its steps and stays usable.</summary>
        public void cancel()
        {
            if (_canceled)
                return;
            cancelChildren();
            var parent = _parent;
            if (parent == null)
            {
                Invoke(onCancel);
                return;
            }
            _canceled = true;
            Release();
            Report("cancelled");
            Invoke(onCancel);
            parent.Remove(this);
            if (!_canDrop && parent._parent != null)
            {
                parent.cancel();
            }
        }

        /// <summary>Cancels every child step, leaving this task running.</summary>
        public Task cancelChildren()
        {
            foreach (var child in Children())
            {
                // Detached first, so the child's cancel does not reach back to this task.
                Remove(child);
                child._parent = null;
                if (child.finished())
                    continue;
                child._canceled = true;
                child.cancelChildren();
                child.Release();
                child.Report("cancelled");
                child.Invoke(child.onCancel);
            }
            return this;
        }

        void Release()
        {
            if (_locked)
            {
                _locked = false;
                LockWrapper.Unlock(InputLockKey);
            }
        }

        void Report(string what)
        {
            if (!_quiet)
            {
                Debug.Log("Task " + _name + " " + what);
            }
        }

        #endregion

        /// <summary>Runs a TaskAction delegate as a task's action.</summary>
        class Call : ActionBase
        {
            readonly TaskAction _action;

            public Call(TaskAction action)
            {
                _action = action;
            }

            public override bool Update(Task t, double dt)
            {
                return _action(t, dt);
            }
        }
    }
}
