/*
 * Moves an object onto its highlight parent's layer, then restores the old layer when the
 * highlight ends. ApplyHighlight acts once, until RemoveHighlight resets it, and subscribes to the
 * darkener activation message and to parent-removal messages. A false activation, removal of its
 * own parent, no UnDarkenerParent left on itself or above, or pool recycling all lead to
 * RemoveHighlight. That restores the layer and destroys this component.
 */
using SharedCore;
using UnityEngine;

/// <summary>
/// Moves the attached object onto the highlight layer while its parent is highlighted.
/// </summary>
public class UnDarkenerChild : PooledComponentInterface
{
    UnDarkenerParent _parent;
    bool initialized;
    int oldLayer;
	public void ApplyHighlight ( UnDarkenerParent parentAddedTo )
	{
		if(!initialized)
		{
			SharedCore.Messenger.AddListener<bool> ( "ActivateDarkener", ActivateDarkener );
            SharedCore.Messenger.AddListener<UnDarkenerParent>("ParentHighlightRemoved", RemoveForParent);
            _parent = parentAddedTo;
			initialized = true;
			// Stores the layer before switching so RemoveHighlight can put it back; the
			// initialized guard stops a second call from overwriting it with the highlight layer.
			oldLayer = gameObject.layer;
			gameObject.layer = parentAddedTo.HighlightLayer;
		}
	}

	public void RemoveHighlight()
	{
        initialized = false;
		Messenger.RemoveListener<bool> ( "ActivateDarkener", ActivateDarkener ); 
        Messenger.RemoveListener<UnDarkenerParent>("ParentHighlightRemoved", RemoveForParent); 
		// Touches the layer only while the component and its object still exist, since removal can
		// also come from recycling or message callbacks.
		if(this && gameObject)
		{
			gameObject.layer = oldLayer;
			DestroyImmediate (this);
		}
	}

	void ActivateDarkener(bool activeStatus)
	{
		if(!activeStatus)
		{
            RemoveHighlight ();
		}
	}

    void RemoveForParent(UnDarkenerParent parent)
    {
        if (_parent == parent)
        {
            RemoveHighlight();
        }
    }

    public void Update()
    {
        var p = GetComponentInParent<UnDarkenerParent>();
        if (!p)
        {
            RemoveHighlight();
        }
        else
        {
            // Tracks the nearest parent found, so RemoveForParent matches the current one.
            if (p != _parent)
            {
                _parent = p;
            }
        }
    }

	void OnDestroy()
	{
		if(initialized)
		{
			Messenger.RemoveListener<bool> ( "ActivateDarkener", ActivateDarkener ); 
            Messenger.RemoveListener<UnDarkenerParent>("ParentHighlightRemoved", RemoveForParent);
		}
	}
    public override void OnRetrieve()
    {
        // don't do anything
    }

    public override void OnRecycle()
    {
        RemoveHighlight();
    }


}
