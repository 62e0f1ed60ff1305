/*
 * Tracks additive scene loads by name. The service's indexer hands out one cached LoadState per
 * scene. Each LoadState starts a Unity async load and runs a coroutine on the service instance
 * that pushes progress into an observable value; when the load finishes it fires the queued
 * callbacks. Load may be called repeatedly on the same state: only a call made while inactive
 * starts an operation, and later calls just queue callbacks and observers. Unload during a load is
 * deferred, because the coroutine first finishes the load and then unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AsyncSceneLoadAssistant : MonoService<AsyncSceneLoadAssistant>
{
    public enum Status
    {
        INACTIVE,
        LOADING,
        ACTIVE
    }

    /// <summary>
    /// One scene's load lifecycle. Loaded needs both active and a progress of 1, so Unload makes it
    /// false at once even while the scene is still in memory.
    /// </summary>
    public class LoadState
    {
        public SharedCore.ObservableValue<float> Progress;

        private Action onLoadComplete;
        private bool active;
        private bool setActiveOnLoad;

        private List<Action<float>> temporaryObservers;

        public LoadState(string name)
        {
            SceneName = name;
            Progress = new SharedCore.ObservableValue<float>();
            temporaryObservers = new List<Action<float>>();
            active = false;
        }

        public string SceneName { get; private set; }
        public bool Active { get { return active; } }
        public bool Loaded { get { return active && Progress.Value >= 1.0f; } }

        public void AllowSetActive()
        {
            setActiveOnLoad = true;
        }

        public void LoadSync()
        {
            if (active)
                return;

            active = true;
            Progress.Value = 1.0f;
            DisconnectTemporaryObservers(this);
            CallOnLoadComplete(this);
            SceneManager.LoadScene(SceneName, LoadSceneMode.Additive);
        }

        /// <summary>
        /// setActive is stored even when a load is already running. The coroutine copies it into
        /// allowSceneActivation each frame, so a later call can hold back or release activation.
        /// While activation is held, Unity's operation never reports done and the completion
        /// callbacks wait. Progress observers stay connected only until completion.
        /// </summary>
        public void Load(Action onComplete, Action<float> onProgress = null, int priority = 100, bool setActive = true)
        {
            setActiveOnLoad = setActive;

            if (!Loaded && onProgress != null)
            {
                temporaryObservers.Add(onProgress);
                Progress.Connect(onProgress, true);
            }

            // For a scene that is already loaded, onComplete runs synchronously and is not queued.
            if (Loaded)
            {
                onComplete();
                return;
            }

            onLoadComplete += onComplete;

            if (!active)
            {
                active = true;
                Progress.Value = 0.0f;

                AsyncOperation loadOperation = SceneManager.LoadSceneAsync(SceneName, LoadSceneMode.Additive);
                loadOperation.priority = priority;
                loadOperation.allowSceneActivation = setActive;

                MonoService<AsyncSceneLoadAssistant>.Instance.StartCoroutine(UpdateProgressValue(loadOperation, this));
            }
        }

        /// <summary>
        /// AllowSetActive lets a held-back load run to completion. The scene is unloaded here only
        /// once progress has reached 1; otherwise the coroutine calls Unload again after the load
        /// finishes, because active is now false.
        /// </summary>
        public void Unload()
        {
            AllowSetActive();
            active = false;

            if (Progress.Value >= 1.0f)
            {
                Progress.Value = 0.0f;
                SceneManager.UnloadScene(SceneName);
            }
        }

        public Status Status
        {
            get
            {
                if (!active)
                    return Status.INACTIVE;

                if (active && !Loaded)
                    return Status.LOADING;

                return Status.ACTIVE;
            }
        }

        private static void DisconnectTemporaryObservers(LoadState self)
        {
            foreach (Action<float> observer in self.temporaryObservers)
            {
                self.Progress.Disconnect(observer);
            }

            self.temporaryObservers.Clear();
        }

        /// <summary>
        /// The delegate is cleared before it is invoked, so a callback that calls Load again queues
        /// into a fresh delegate rather than being run twice.
        /// </summary>
        private static void CallOnLoadComplete(LoadState self)
        {
            Action temp = self.onLoadComplete;
            self.onLoadComplete = null;

            if (temp != null)
            {
                temp();
            }
        }

        private static IEnumerator UpdateProgressValue(AsyncOperation loadOperation, LoadState self)
        {
            while (loadOperation.isDone == false)
            {
                yield return null;

                if (loadOperation.allowSceneActivation != self.setActiveOnLoad)
                {
                    loadOperation.allowSceneActivation = self.setActiveOnLoad;
                }

                if (loadOperation.progress > self.Progress.Value)
                    self.Progress.Value = loadOperation.progress;
            }

            self.Progress.Value = 1.0f;
            DisconnectTemporaryObservers(self);
            CallOnLoadComplete(self);

            if (!self.active)
            {
                self.Unload();
            }
        }
    }

    private Dictionary<string, LoadState> states = new Dictionary<string, LoadState>();

    /// <summary>
    /// Creates and caches a LoadState on first lookup. Entries are never removed, so later lookups
    /// of the same scene name return the same object.
    /// </summary>
    public LoadState this[string SceneName]
    {
        get
        {
            LoadState retValue = null;

            if (!states.TryGetValue(SceneName, out retValue))
            {
                retValue = new LoadState(SceneName);
                states.Add(SceneName, retValue);
            }

            return retValue;
        }
    }
}
