using System.Collections;
using SharedCore;
using UnityEngine;

/// <summary>
/// Allows for the on-scene loading of images by  attaching this component and specifying the resource to load.
/// The resource is loaded on Enable, or when the load message is received if one is configured.
/// </summary>
public class ImageResourceHandler : MonoBehaviour
{
    /// <summary>
    /// The name of the resource to load.
    /// </summary>
    public string ResourceWithImage;

    /// <summary>
    /// The name of the message that will trigger the loading of the resource.
    /// </summary>
    public string MessageToLoad;

    /// <summary>
    /// The name of the message that will trigger the unloading of the resource.
    /// </summary>
    public string MessageToUnload;

	/// <summary>
	/// Whether the resources should be unloaded on Disable
	/// </summary>
    public bool UnloadOnDisable;

    /// <summary>
    /// Reference to the initialization handler if the resource was loaded asynchronously.
    /// </summary>
    private Coroutine _initialize;

    /// <summary>
    /// Reference to the loaded prefab.
    /// </summary>
    private GameObject _loadedContents;

    /// <summary>
    /// Whether message listeners have been added.
    /// </summary>
    protected bool _listenersAdded = false;

    /// <summary>
    /// Registers for any associated messages (if necessary).
    /// </summary>
    private void Awake()
    {
        if (!string.IsNullOrEmpty(MessageToLoad))
            Messenger.AddListener(MessageToLoad, AsyncContentLoad);

        if (!string.IsNullOrEmpty(MessageToUnload))
            Messenger.AddListener(MessageToUnload, UnloadAsset);
    }

    /// <summary>
    /// Unregisters any associated messages.
    /// </summary>
    private void OnDestroy()
    {
        if (!string.IsNullOrEmpty(MessageToLoad))
            Messenger.RemoveListener(MessageToLoad, AsyncContentLoad);

        if (!string.IsNullOrEmpty(MessageToUnload))
            Messenger.RemoveListener(MessageToUnload, UnloadAsset);
    }

    /// <summary>
    /// Initializes immediately if not configured to use listeners.
    /// </summary>
    private void OnEnable()
    {
        // With a load message configured, enabling loads nothing, and loading waits for the
        // message.
        if (string.IsNullOrEmpty(MessageToLoad))
            SyncContentLoad();
    }

    /// <summary>
    /// Cleans up if configured to do so.
    /// </summary>
    private void OnDisable()
    {
        if (UnloadOnDisable)
            UnloadAsset();
    }

    /// <summary>
    /// Asynchronously loads and instantiates the designated resource.
    /// </summary>
    public void AsyncContentLoad()
    {
        // The coroutine runs on the UIAssistant service, so it keeps going even if this object is
        // deactivated.
        if (_loadedContents == null)
        {
            ResourceRequest request = Resources.LoadAsync<GameObject>(ResourceWithImage);
            _initialize = MonoService<UIAssistant>.Instance.StartCoroutine(WaitForLoadThenInstantiate(request));
        }
    }

    /// <summary>
    /// Loads and instantiates the designated resource on the current thread.
    /// </summary>
    public void SyncContentLoad()
    {
        if (_loadedContents == null)
        {
            // Stops any pending async load, so _initialize no longer refers to a running
            // coroutine.
            CancelAsyncLoad();
            _loadedContents = UnityExtension.LoadFromPrefab(gameObject, Resources.Load<GameObject>(ResourceWithImage));

            if (_loadedContents)
            {
                _loadedContents.SetActive(true);
                Initialize();
            }
        }
    }

    /// <summary>
    /// Public routine to remove the loaded resource from the scene.
    /// </summary>
    public void UnloadAsset()
    {
        // Cancelled first, so a load that finishes later can't bring the contents back.
        CancelAsyncLoad();

        if (_loadedContents)
        {
            Destroy(_loadedContents);
            // Destroy is deferred to the end of the frame. Clearing the field lets a reload start
            // at once.
            _loadedContents = null;
        }
    }

    /// <summary>
    /// Coroutine that occurs asynchronously, rechecks loading operation until loaded, then installs the resource on the object reference attached to this component.
    /// </summary>
    /// <param name="result">Reference to the currently asynchronously loading resource.</param>
    private IEnumerator WaitForLoadThenInstantiate(ResourceRequest result)
    {
        while (!result.isDone)
            yield return 0;

        // Rechecked after waiting, because a synchronous load may have filled this in the
        // meantime.
        if (_loadedContents == null)
        {
            _loadedContents = UnityExtension.LoadFromPrefab(gameObject, result.asset as GameObject);

            if (_loadedContents)
            {
                _loadedContents.SetActive(true);
                Initialize();
            }
        }

        _initialize = null;
    }

    /// <summary>
    /// If a resource is loading asynchronously, calling this method will cancel any further loading.
    /// </summary>
    private void CancelAsyncLoad()
    {
        if (_initialize != null)
        {
            MonoService<UIAssistant>.Instance.StopCoroutine(_initialize);
            _initialize = null;
        }
    }

    /// <summary>
    /// Performs any final adjustments that are necessary. You may modify this function to your needs.
    /// </summary>
    private void Initialize()
    {
        if (_loadedContents)
        {
            // Strips the instance suffix so the name matches the resource, for example
            // "Banner(Clone)" becomes "Banner".
            int indexOfCloneString = _loadedContents.name.IndexOf("(Clone)");
            if (indexOfCloneString > -1)
                _loadedContents.name = _loadedContents.name.Substring(0, indexOfCloneString);

            Animator anim = GetComponent<Animator>();
            // Rebinding lets an animator on this object pick up the newly added children.
            if (anim)
                anim.Rebind();

            //Size the image to the renderer that this component is attached to.
            RectTransform rt = GetComponent<RectTransform>();
            if (rt)
            {
                RectTransform otherRt = _loadedContents.GetComponent<RectTransform>();
                // Only sizeDelta is copied. Anchors are left as the prefab set them.
                if (otherRt)
                    otherRt.sizeDelta = rt.sizeDelta;
            }
        }
    }
}
