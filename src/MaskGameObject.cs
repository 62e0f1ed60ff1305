/*
 * In Awake, applies one action to this GameObject, but only when its Mask equals the static
 * Environment value, which starts as Production. The action either destroys or deactivates the
 * object, turns its other MonoBehaviours on or off, or activates its direct children.
 */
using UnityEngine;

public class MaskGameObject : MonoBehaviour
{
    public EAction Action = EAction.EnableComponents;
    public MaskType Mask = MaskType.Development;

    public enum MaskType
    {
        Development = 1,
        Staging = 2,
        Production = 3
    }

    public enum EAction
    {
        DestroyObject,
        DisableObject,
        DisableComponents,
        EnableComponents,
        EnableAllChildren
    }

    static MaskType Environment = MaskType.Production; 

    void Awake()
    {
        // The comparison is exact equality, so a Development mask, for example, does nothing while
        // Environment is Production.
        if (Mask == Environment)
        {
            switch (Action)
            {
                case EAction.EnableAllChildren:
                    // Only immediate children are activated; deeper descendants keep their own
                    // active flags.
                    for (int i = 0, count = transform.childCount; i < count; ++i)
                    {
                        transform.GetChild(i).gameObject.SetActive(true);
                    }
                    break;

                case EAction.EnableComponents:
                case EAction.DisableComponents:
                        // Only MonoBehaviours on this object itself are affected, not those on
                        // children. This component is skipped so that it stays enabled.
                        var comps = gameObject.GetComponents<MonoBehaviour>();
                        foreach (MonoBehaviour comp in comps)
                        {
                            if (comp != this)
                            {
                                comp.enabled = Action == EAction.EnableComponents;
                            }
                        }
                        break;

                case EAction.DisableObject:
                        gameObject.SetActive(false);
                        break;

                case EAction.DestroyObject:
                        Destroy(gameObject);
                        break;

            }

        }
    }

    private static bool HasFlag(MaskType a, MaskType b)
    {
        return ((a & b) == b);
    }

}
