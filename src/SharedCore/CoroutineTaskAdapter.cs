using System.Collections;
using UnityEngine;

namespace SharedCore
{
    /// <summary>
    /// Runs a coroutine on the given behaviour when its task starts; the task is done when the
    /// coroutine ends.
    /// </summary>
    public class CoroutineTaskAdapter : ActionBase
    {
        readonly MonoBehaviour _owner;
        readonly IEnumerator _coroutine;
        bool _done;

        public CoroutineTaskAdapter(MonoBehaviour owner, IEnumerator coroutine)
        {
            _owner = owner;
            _coroutine = coroutine;
        }

        public override void OnStart(Task t)
        {
            _owner.StartCoroutine(Run());
        }

        IEnumerator Run()
        {
            yield return _coroutine;
            _done = true;
        }

        public override bool Update(Task t, double dt)
        {
            return _done;
        }
    }
}
