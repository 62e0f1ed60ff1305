using UnityEngine;

using SharedCore; // Messenger

/// <summary>
/// Lifts an object above the darkener overlay. It moves the object to the highlight layer, and a UI
/// object is also reparented under the darkener's UI parent. RemoveHighlight restores all of it
/// from the values recorded here.
/// </summary>
public class UnDarkenerParent : PooledComponentInterface
{
    public int HighlightLayer;
    public int oldLayer;
    public Transform oldParent;
    public bool ui; // did the object have a rect transform?
    public UnityEngine.Vector3 localPos;
    public UnityEngine.Vector3 worldPos;
    public UnityEngine.Vector3 localScale;
    public UnityEngine.Vector3 globalScale;
    public int[] layers;
    public Transform[] children;
    bool initialized;

    // parent gameobject inside darkener canvas?
    void ParentToDarkenerCanvas()
    {
        if (ui)
        {  
            // reparent ui Gos
            gameObject.transform.SetParent(Darkener.m.Ui_Parent, true);

            // rescale to parent canvas
           
            float unParentedGlobalX = gameObject.transform.lossyScale.x;
            // Reparenting can change the world scale. For example, if lossyScale.x now reads 2
            // against a recorded 1, the coefficient is 2 and the local scale is halved back to the
            // original size.
            var coefScaleUI = unParentedGlobalX / globalScale.x;
            // A zero coefficient would divide by zero, so the scale is left as it is.
            if (coefScaleUI != 0.0f)
            {
                gameObject.transform.localScale *= 1 / coefScaleUI;
            }

            // Puts the object back on its recorded world position after the rescale.
            gameObject.transform.position = worldPos;
        }
    }

    // should only need to call this once
    // dark stuff done outsude because sometimes we DONT want the object to be offset hierarchically, just so it appears highlighted
    public void ApplyHighlight()
    {
        // Later calls do nothing until RemoveHighlight clears the flag.
        if (initialized)
        {
            return;
        }
        initialized = true;
        
        // even though syncing ALWAYS occurs, we cant rely on the order of broadcast reception
        // hence want to call it here too for sure for sure
        SharedCore.Messenger.AddListener<bool>("ActivateDarkener", ActivateDarkener);
            
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        ui = rect != null; // null is false, some object otherwise

        if (ui == false)
        {
            Darkener.m.ConditionallySetup3DCamera();
        }
        
        // All of these values must be taken before reparenting and the layer change, because
        // RemoveHighlight restores from them.
        HighlightLayer = LayerMask.NameToLayer(Darkener.m.HiLightLayerName);
        oldLayer = gameObject.layer;
        oldParent = gameObject.transform.parent;
        localPos = gameObject.transform.localPosition;
        worldPos = gameObject.transform.position;
        localScale = gameObject.transform.localScale;
        globalScale = gameObject.transform.lossyScale;
        ParentToDarkenerCanvas();
        
        gameObject.layer = HighlightLayer;
        HighlightChildren();
    }

    public void RemoveHighlight(bool broadcast = true)
    {
        initialized = false;
        SharedCore.Messenger.RemoveListener<bool>("ActivateDarkener", ActivateDarkener);

        if (broadcast)
        {
            SharedCore.Messenger.Broadcast("ParentHighlightRemoved", this);
        }
        // The object may already be destroyed here, so Unity's null check guards the restore.
        if (this && this.gameObject)
        {
            gameObject.layer = oldLayer;
            // Only UI objects were reparented, so only they are moved back. Scale is restored for
            // every object.
            if (ui)
            {
                transform.SetParent(oldParent, true);
                transform.localPosition = localPos;
            }
            transform.localScale = localScale;
            // Removing the component means the next highlight starts from a new component and a
            // fresh snapshot.
            DestroyImmediate(this);
        }
    }


    public void HighlightChildren()
    {
        HighlightLayer = LayerMask.NameToLayer(Darkener.m.HiLightLayerName);

        Transform[] allChilds = gameObject.GetComponentsInChildren<Transform > (true /* include inactive objects*/);

        for (int j = 0; j < allChilds.Length; j++)
        {
                 
            // The result includes this transform, whose layer ApplyHighlight sets directly.
            if (allChilds[j] != transform)
            {
                // note: this will have issue if this obj currently doesnt have children, but gains them later!
                UnDarkenerChild highlighter = allChilds[j].GetOrAddComponent<UnDarkenerChild>();
                highlighter.ApplyHighlight(this);
            }
        }
    }


    // this is mainly here to REhighlight.
    public void Update()
    {
        // Running every frame also catches children added after ApplyHighlight.
        HighlightChildren();
    }

    void ActivateDarkener(bool activeStatus)
    {
        // Only deactivation removes the highlight. Passing false keeps ParentHighlightRemoved from
        // being broadcast.
        if (!activeStatus)
        {
           RemoveHighlight(false);
        }
    }

    void OnDestroy()
    {
        // The listener is only registered while initialized.
        if (initialized)
        {
            SharedCore.Messenger.RemoveListener<bool>("ActivateDarkener", ActivateDarkener);
        }
    }

    public override void OnRetrieve()
    {
        // nothing
    }

    public override void OnRecycle()
    {
        RemoveHighlight(true);
    }
}
