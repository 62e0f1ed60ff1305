/*
 * Places a prefab instance under target, either through target.Retrieve or as a new instance, with
 * an optional world-scale correction and a local offset, and remembers it as the most recent
 * object. That object can later be unparented, with its particle systems stopped, and then
 * recycled at once or after a delay. Messenger messages can trigger spawning and despawning; their
 * listeners are added on enable and removed on disable.
 */
using System;
using System.Collections;
using SharedCore;
using UnityEngine;

public class SpawnEffect : MonoBehaviour
{
    public GameObject prefab;
    public Transform target;
    public Vector3 localOffset;
    public bool preserveWorldScale = true;
    /// <summary>
    /// Only the latest spawn is kept. Each spawn overwrites it, so earlier instances can no longer
    /// be reached through this component.
    /// </summary>
    GameObject result;

    public Action<GameObject> onUnParent;

    public string SpawnMessage;
    public string DespawnMessage;
    public string SpawnOrDespawnMessage;
    public float DespawnFromMessageTime;	// Delay in seconds before despawning via DespawnMessage

    /// <summary>
    /// OnDisable removes the listeners using the message names current at that time, so the names
    /// should not change while the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        if (!string.IsNullOrEmpty(DespawnMessage))
            Messenger.AddListener(DespawnMessage, DespawnEventListener);
        if (!string.IsNullOrEmpty(SpawnMessage))
            Messenger.AddListener(SpawnMessage, SpawnEventListener);

        if (!string.IsNullOrEmpty(SpawnOrDespawnMessage))
            Messenger.AddListener<bool>(SpawnOrDespawnMessage, SpawnOrDespawnEventListener);
    }

    private void OnDisable()
    {
        if (!string.IsNullOrEmpty(DespawnMessage))
            Messenger.RemoveListener(DespawnMessage, DespawnEventListener);
        if (!string.IsNullOrEmpty(SpawnMessage))
            Messenger.RemoveListener(SpawnMessage, SpawnEventListener);

        if (!string.IsNullOrEmpty(SpawnOrDespawnMessage))
            Messenger.RemoveListener<bool>(SpawnOrDespawnMessage, SpawnOrDespawnEventListener);
    }

    private void SpawnEventListener()
    {
        PoolRetrieveEvent();
    }

    private void DespawnEventListener()
    {
        UnparentAndRecycleRecentObject(DespawnFromMessageTime);
    }

    private void SpawnOrDespawnEventListener(bool result)
    {
        if (result)
            SpawnEventListener();
        else
            DespawnEventListener();
    }

    public void PoolRetrieveEvent()
    {
        result = target.Retrieve(prefab);

        // Dividing by the target's lossy scale cancels the parent's world scale. Under a target
        // scaled 2, a local scale of 1 becomes 0.5, keeping a world size of 1.
        if (preserveWorldScale)
            result.transform.localScale = result.transform.localScale.Divide(target.lossyScale);

        result.transform.localPosition += localOffset;
    }

    public GameObject PoolRetrieve()
    {
        result = target.Retrieve(prefab);

        if (preserveWorldScale)
            result.transform.localScale = result.transform.localScale.Divide(target.lossyScale);

        result.transform.localPosition += localOffset;

        return result;
    }

    public void InstantiateEvent()
    {
        result = UnityExtension.LoadFromPrefab(target, prefab);

        if (preserveWorldScale)
            result.transform.localScale = result.transform.localScale.Divide(target.lossyScale);

        result.transform.localPosition += localOffset;
    }

    public GameObject Instantiate()
    {
        result = UnityExtension.LoadFromPrefab(target, prefab);

        if (preserveWorldScale)
            result.transform.localScale = result.transform.localScale.Divide(target.lossyScale);

        result.transform.localPosition += localOffset;

        return result;
    }

    public void UnparentRecentObject()
    {
        if (result)
        {
            // Unparenting leaves the effect where it is in the world, and Stop ends emission on
            // its particle systems.
            result.transform.parent = null;

            ParticleSystem[] particleSytems = result.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem ps in particleSytems)
                ps.Stop();

            var temp = result;
            // result is cleared before the callback runs, so the callback takes over the object,
            // and anything spawned inside the callback becomes the new result.
            result = null;

            if (onUnParent != null)
            {
                onUnParent(temp);
            }
        }

    }

    public void RecycleRecentObject(float delay = 0f)
    {
        if (result)
        {
            // Unlike UnparentAndRecycleRecentObject, this leaves the object parented and always
            // goes through the coroutine, even with a zero delay.
            StartCoroutine(RecycleObjectCoroutine(result, delay));
        }
    }

    public void UnparentAndRecycleRecentObject(float delay = 0f)
    {
        if (result)
        {
            result.transform.parent = null;

            ParticleSystem[] particleSytems = result.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem ps in particleSytems)
                ps.Stop();

            if (delay > 0f)
            {
                StartCoroutine(RecycleObjectCoroutine(result, delay));
            }
            else
            {
                RecycleObject(result);
            }
            
        }
    }

    /// <summary>
    /// Clears result before the first yield. An object spawned during the delay therefore stays
    /// tracked and is not the one recycled.
    /// </summary>
    IEnumerator RecycleObjectCoroutine(GameObject target, float delay = 0f)
    {
        result = null;
        yield return new WaitForSeconds(delay);
        target.Recycle();
    }

    void RecycleObject(GameObject target)
    {
        target.Recycle();
        result = null;
    }
}
