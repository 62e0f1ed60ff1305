using UnityEngine;

namespace SharedCore
{
    /// <summary>
    /// Holds the root of a scene's task tree; its owner advances it with task.update. While it
    /// lives, tasks made with makeCurrent join it.
    /// </summary>
    public class RootTask : MonoBehaviour
    {
        public Task task = new Task("Root");

        void Awake()
        {
            Task.current = task;
        }

        void OnDestroy()
        {
            if (Task.current == task)
            {
                Task.current = null;
            }
        }
    }
}
