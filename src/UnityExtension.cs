using SharedCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using System.Threading;
using System.Reflection;

public static class UnityExtension
{
    public static void AddPersistentListener(this Button.ButtonClickedEvent button, UnityAction call)
    {
        button.AddListener(call);
    }

    public static bool RayPassesThroughUI(Vector2 pos)
    {
        for (int i = 0; i < Camera.allCamerasCount; i++)
        {
            if (Camera.allCameras[i] != null && Camera.allCameras[i].isActiveAndEnabled)
            {
                Ray ray = Camera.allCameras[i].ScreenPointToRay(pos);
                RaycastHit hit;
                int UILayerBitMask = 1 << LayerMask.NameToLayer("UI");
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, UILayerBitMask))
                {
                    //ray passed THROUGH the thing...
                    return true;
                }
            }
        }
        return false;
    }


    public static void SetPositionX(this Transform t, float newX) { t.position = new Vector3(newX, t.position.y, t.position.z); }

    public static void SetPositionY(this Transform t, float newY) { t.position = new Vector3(t.position.x, newY, t.position.z); }

    public static void SetPositionZ(this Transform t, float newZ) { t.position = new Vector3(t.position.x, t.position.y, newZ); }

    public static void SetPosition(this Transform t, float newX, float newY) { t.position = new Vector3(newX, newY, t.position.z); }

    public static void SetPosition(this Transform t, float newX, float newY, float newZ) { t.position = new Vector3(newX, newY, newZ); }

    public static Vector3 LerpWithoutClamp(Vector3 A, Vector3 B, float t)
    {
        return A + (B - A) * t;
    }

    public static Vector2 LerpWithoutClamp(Vector2 A, Vector2 B, float t)
    {
        return A + (B - A) * t;
    }

    public static Vector3 Mix(this Vector3 start, Vector3 end, float percent, float strength = 1)
    {
        return LerpWithoutClamp(start, end, MathExtensions.Mix(0, 1, percent, strength));
    }

    public static Vector3 MixIn(this Vector3 start, Vector3 end, float percent, float strength = 1)
    {
        return LerpWithoutClamp(start, end, MathExtensions.MixIn(0, 1, percent, strength));
    }

    public static Vector3 MixOut(this Vector3 start, Vector3 end, float percent, float strength = 1)
    {
        return LerpWithoutClamp(start, end, MathExtensions.MixOut(0, 1, percent, strength));
    }

    public static Vector3 MixInOut(this Vector3 start, Vector3 end, float percent, float strength = 1)
    {
        return LerpWithoutClamp(start, end, MathExtensions.MixInOut(0, 1, percent, strength));
    }

    public static Vector2 Mix(this Vector2 start, Vector2 end, float percent, float strength = 1)
    {
        return LerpWithoutClamp(start, end, MathExtensions.Mix(0, 1, percent, strength));
    }

    public static Vector2 MixIn(this Vector2 start, Vector2 end, float percent, float strength = 1)
    {
        return LerpWithoutClamp(start, end, MathExtensions.MixIn(0, 1, percent, strength));
    }

    public static Vector2 MixOut(this Vector2 start, Vector2 end, float percent, float strength = 1)
    {
        return LerpWithoutClamp(start, end, MathExtensions.MixOut(0, 1, percent, strength));
    }

    public static Vector2 MixInOut(this Vector2 start, Vector2 end, float percent, float strength = 1)
    {
        return LerpWithoutClamp(start, end, MathExtensions.MixInOut(0, 1, percent, strength));
    }

    public static void Play(this Animation anim, string name, float newSpeed)
    {
        if (!string.IsNullOrEmpty(name) && anim[name] != null)
        {
            anim[name].speed = newSpeed;
            anim.Play(name);
        }
        else
        {
            Debug.LogError(string.Format("Attempted to call Animation.Play extension with bad args. Clip name: {0}. Clip on Animation: {1}", string.IsNullOrEmpty(name) ? "--IsNullOrEmpty--" : name, anim[name] != null));
        }
    }

    public static IEnumerator WaitOnCompleteThenCall(ReferenceValue<bool> complete, Action continueOnMain)
    {
        while (!complete.Value)
        {
            yield return 0;
        }

        continueOnMain();
    }

    public static void AsyncAndContinue(this MonoBehaviour self, Action asyncAction, Action continueOnMain)
    {
        ReferenceValue<bool> complete = new ReferenceValue<bool>(false);
        ThreadPool.QueueUserWorkItem(o =>
        {
            try
            {
                asyncAction();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            complete.Value = true;
        });

        self.StartCoroutine(WaitOnCompleteThenCall(complete, continueOnMain));
    }

    public static Vector3 Divide(this Vector3 lhs, Vector3 rhs)
    {
        return new Vector3(lhs.x / rhs.x, lhs.y / rhs.y, lhs.z / rhs.z);
    }

    public static Vector3 Multiply(this Vector3 lhs, Vector3 rhs)
    {
        return new Vector3(lhs.x * rhs.x, lhs.y * rhs.y, lhs.z * rhs.z);
    }

    public static void KillChildren(this GameObject self)
    {
        KillChildren(self.transform);
    }

    public static void KillChildren(this Transform self)
    {
        for (int i = self.childCount - 1; i >= 0; i--)
        {
            self.GetChild(i).gameObject.Recycle();
        }
    }

    public static void KillChildrenImmediately(this GameObject self)
    {
        KillChildrenImmediately(self.transform);
    }

    public static void KillChildrenImmediately(this Transform self)
    {
        for (int i = self.childCount - 1; i >= 0; i--)
        {
            GameObject.DestroyImmediate(self.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Destroys every child (at the end of the frame, as Destroy does).
    /// </summary>
    public static void Clear(this Transform self)
    {
        for (int i = self.childCount - 1; i >= 0; i--)
        {
            GameObject.Destroy(self.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// The element's rectangle in screen pixels, measured from the top-left corner of the screen (GUI space).
    /// </summary>
    public static Rect GetScreenRect(this RectTransform self)
    {
        var corners = new Vector3[4];
        self.GetWorldCorners(corners);
        return new Rect(corners[0].x, Screen.height - corners[1].y, corners[2].x - corners[0].x, corners[1].y - corners[0].y);
    }

    public static Transform FindDeep(this Transform self, string name)
    {
        for (int i = 0; i < self.transform.childCount; i++)
        {
            Transform child = self.transform.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
        }

        for (int i = 0; i < self.transform.childCount; i++)
        {
            Transform result = FindDeep(self.transform.GetChild(i), name);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    public static GameObject FindDeep(this GameObject self, string name)
    {
        for (int i = 0; i < self.transform.childCount; i++)
        {
            Transform child = self.transform.GetChild(i);
            if (child.name == name)
            {
                return child.gameObject;
            }
        }

        for (int i = 0; i < self.transform.childCount; i++)
        {
            GameObject result = FindDeep(self.transform.GetChild(i).gameObject, name);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    public static GameObject SpawnPrefab(this GameObject self, string name, GameObject prefab)
    {
        GameObject newObject = GameObject.Find(name);
        if (newObject == null)
        {
            newObject = GameObject.Instantiate(prefab);
            newObject.name = name;
        }
        return newObject;
    }

    /// <summary>
    /// Gets the complete bounds for all renderers present in gameObject
    /// </summary>
    public static Bounds GetCombinedBounds(this Transform transform)
    {
        bool firstTime = true;

        Bounds bounds = new Bounds(transform.position, Vector3.zero);
        foreach (Renderer renderer in transform.GetComponentsInChildren<Renderer>())
        {
            if (firstTime)
            {
                bounds = renderer.bounds;
            }
            else
            {
                bounds.Encapsulate(renderer.bounds);
            }

            firstTime = false;
        }

        return bounds;
    }

    /// <summary>
    /// Gets the complete bounds for all renderers present in gameObject
    /// </summary>
    public static Bounds GetCombinedBounds(this GameObject go)
    {
        return GetCombinedBounds(go.transform);
    }



    public static void SaveAsPrefab(this GameObject self, string basePathIfNotFound = "Assets/Prefabs/")
    {
#if UNITY_EDITOR
        UnityEditor.PrefabUtility.SaveAsPrefabAssetAndConnect(self, basePathIfNotFound + self.name + ".prefab", UnityEditor.InteractionMode.AutomatedAction);
#endif
    }


    public static GameObject LoadFromPrefab(this GameObject parent, GameObject prefab, string layerName = "")
    {
        GameObject newChild = GameObject.Instantiate(prefab);
        newChild.transform.SetParent(parent.transform, false);
        if (layerName != string.Empty)
        {
            newChild.layer = LayerMask.NameToLayer(layerName);
        }

        return newChild;
    }

    public static GameObject LoadFromPrefab(this GameObject parent, GameObject prefab, Vector3 position, string layerName = "")
    {
        GameObject newChild = LoadFromPrefab(parent, prefab, layerName);
        if (newChild != null)
        {
            newChild.transform.position = position;
        }

        return newChild;
    }

    public static GameObject LoadFromPrefab(this Transform parent, GameObject prefab, string layerName = "")
    {
        return LoadFromPrefab(parent.gameObject, prefab, layerName);
    }

    public static GameObject LoadFromPrefab(this Transform parent, GameObject prefab, Vector3 position, string layerName = "")
    {
        return LoadFromPrefab(parent.gameObject, prefab, position, layerName);
    }

    public static GameObject LoadFromPrefab(this Transform parent, GameObject prefab, Vector3 position, float scaleBy, string layerName = "")
    {
        GameObject newChild = LoadFromPrefab(parent.gameObject, prefab, position, layerName);
        newChild.transform.localScale *= scaleBy;
        return newChild;
    }

    public static GameObject LoadFromResources(this GameObject parent, string assetLocation, string layerName = "")
    {
        if (!string.IsNullOrEmpty(assetLocation))
        {
            GameObject prefab = Resources.Load(assetLocation) as GameObject;
            if (prefab != null)
            {
                GameObject newChild = LoadFromPrefab(parent, prefab, layerName ?? string.Empty);
                newChild.name = assetLocation;
                return newChild;
            }
            else
            {
                Debug.LogError("Failed to load " + assetLocation, parent);
            }
        }

        return null;
    }

    public static GameObject LoadFromResources(this GameObject parent, string assetLocation, Vector3 position, string layerName = "")
    {
        GameObject newChild = LoadFromResources(parent, assetLocation, layerName);
        if (newChild != null)
        {
            newChild.transform.position = position;
        }

        return newChild;
    }

    public static GameObject LoadFromResources(this Transform parent, string assetLocation, string layerName = "")
    {
        return LoadFromResources(parent.gameObject, assetLocation, layerName);
    }

    public static GameObject LoadFromResources(this Transform parent, string assetLocation, Vector3 position, string layerName = "")
    {
        return LoadFromResources(parent.gameObject, assetLocation, position, layerName);
    }

    public static GameObject LoadFromResources(this Transform parent, string assetLocation, Vector3 position, float scaleBy, string layerName = "")
    {
        GameObject newChild = LoadFromResources(parent.gameObject, assetLocation, position, layerName);
        newChild.transform.localScale *= scaleBy;
        return newChild;
    }

    public static bool HasParameter(this Animator self, string name, AnimatorControllerParameterType type)
    {
        if (!self)
        {
            return false;
        }

        return self.parameters.Any(currParam => currParam.type == type && currParam.name == name);
    }

    public static bool HasTrigger(this Animator self, string name)
    {
        return self.HasParameter(name, AnimatorControllerParameterType.Trigger);
    }

    public static bool HasBool(this Animator self, string name)
    {
        return self.HasParameter(name, AnimatorControllerParameterType.Bool);
    }

    public static bool HasInteger(this Animator self, string name)
    {
        return self.HasParameter(name, AnimatorControllerParameterType.Int);
    }

    public static bool HasFloat(this Animator self, string name)
    {
        return self.HasParameter(name, AnimatorControllerParameterType.Float);
    }

    public static T GetComponentInParentIncludeInactive<T>(this Transform current) where T : MonoBehaviour
    {
        while (current != null)
        {
            T component = current.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
            current = current.transform.parent;
        }
        return null;
    }

    public static T GetComponentInParentIncludeInactive<T>(this GameObject current) where T : MonoBehaviour
    {
        if (!current)
        {
            return null;
        }

        return current.transform.GetComponentInParentIncludeInactive<T>();
    }

    public static T GetComponentInParentIncludeInactive<T>(this MonoBehaviour current) where T : MonoBehaviour
    {
        if (!current)
        {
            return null;
        }

        return current.transform.GetComponentInParentIncludeInactive<T>();
    }

    public static GameObject CloneVisual(this GameObject toClone, string newSpriteLayer = null, int spriteSortingOffset = 0)
    {
        GameObject comp = new GameObject(toClone.name + "_visualClone");
        comp.transform.SetParent(toClone.transform.parent, true);
        comp.transform.position = toClone.transform.position;
        comp.transform.localScale = toClone.transform.localScale;

        SpriteRenderer[] sprites = toClone.GetComponentsInChildren<SpriteRenderer>(toClone);
        int id = 0;

        foreach (SpriteRenderer sprite in sprites)
        {
            if (sprite.gameObject.GetComponent<SkipClone>() != null)
            {
                continue;
            }

            if (sprite && sprite.enabled && sprite.gameObject.activeSelf)
            {
                GameObject newSpriteObject = new GameObject("Sprite_" + id++);
                newSpriteObject.transform.SetParent(comp.transform, true);
                newSpriteObject.transform.localPosition = sprite.transform.localPosition;
                newSpriteObject.transform.localScale = sprite.transform.localScale;

                SpriteRenderer duplicate = newSpriteObject.AddComponent<SpriteRenderer>();
                duplicate.CopyComponentValues(sprite);

                if (!string.IsNullOrEmpty(newSpriteLayer))
                {
                    duplicate.sortingLayerName = newSpriteLayer;
                }
                duplicate.sortingOrder += spriteSortingOffset;
            }
        }

        return comp;
    }

    public static void AssignLayerOrder(this GameObject toReOrder, string layer, int order)
    {
        SpriteRenderer[] sprites = toReOrder.GetComponentsInChildren<SpriteRenderer>(toReOrder);
        bool anyFound = false;
        int lowestOrder = 0;


        foreach (SpriteRenderer sprite in sprites)
        {
            if (sprite)
            {
                if (!anyFound)
                {
                    anyFound = true;
                    lowestOrder = sprite.sortingOrder;
                }
                else
                {
                    lowestOrder = Mathf.Min(lowestOrder, sprite.sortingOrder);
                }
            }
        }

        foreach (SpriteRenderer sprite in sprites)
        {
            if (sprite)
            {
                sprite.sortingLayerName = layer;
                sprite.sortingOrder = (sprite.sortingOrder - lowestOrder) + order;
            }
        }
    }


    /// <summary>
    /// Clones the compenent of same type into self (or returns null if not the same type)
    /// Source: http://answers.unity3d.com/questions/458207/copy-a-component-at-runtime.html
    /// </summary>
    public static T CopyComponentValues<T>(this Component comp, T other) where T : Component
    {
        Type type = comp.GetType();
        if (type != other.GetType())
        {
            return null; // type mis-match
        }

        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default;
        PropertyInfo[] pinfos = type.GetProperties(flags);
        foreach (var pinfo in pinfos)
        {
            if (pinfo.CanWrite)
            {
                try
                {
                    pinfo.SetValue(comp, pinfo.GetValue(other, null), null);
                }
                catch { } // In case of NotImplementedException being thrown. For some reason specifying that exception didn't seem to catch it, so I didn't catch anything specific.
            }
        }
        FieldInfo[] finfos = type.GetFields(flags);
        foreach (var finfo in finfos)
        {
            finfo.SetValue(comp, finfo.GetValue(other));
        }
        return comp as T;
    }

    /// <summary>
    /// If no component is found returns instantly with an error.  Use T Component::GetComponent(type) if you would like a call
    /// without an error if no component is found
    /// </summary>
    public static T GetSafeComponent<T>(this GameObject obj) where T : MonoBehaviour
    {
        T comp = obj.GetComponent<T>();
        if (comp == null)
        {
            Debug.LogError("Expected to find component of type " + typeof(T) + " but found none", obj);
        }
        return comp;
    }

    /// <summary>
    /// Gives the rect this width and height, keeping its anchors and pivot.
    /// </summary>
    public static void SetSize(this RectTransform rectTransform, Vector2 size)
    {
        rectTransform.sizeDelta += size - rectTransform.rect.size;
    }

    public static T GetOrAddComponent<T>(this Component parent) where T : Component
    {
        T comp = parent.GetComponent<T>();
        if (comp)
        {
            return comp;
        }

        return parent.gameObject.AddPooledComponent<T>();
    }

    public static T GetOrAddComponent<T>(this GameObject parent) where T : Component
    {
        T comp = parent.GetComponent<T>();
        if (comp)
        {
            return comp;
        }

        return parent.AddPooledComponent<T>();
    }

    public static T GetOrAddComponent<T>(this Transform parent) where T : Component
    {
        T comp = parent.GetComponent<T>();
        if (comp)
        {
            return comp;
        }

        return parent.gameObject.AddPooledComponent<T>();
    }

    public static bool DrawEditorDropdown(ref string value, string label, string[] optionList)
    {
        return false;
    }

    public static T GetChildByName<T>(this GameObject gameObject, string name) where T : Component
    {
        T[] children = gameObject.GetComponentsInChildren<T>(true);
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i].name == name)
            {
                return children[i];
            }
        }
        return null;
    }

    public static IEnumerator FlyToAndDestroy(this GameObject go, float delay, Vector3 targetPosition, float speed, float strength = 3, Action updateCallback = null, Action finishCallback = null)
    {
        yield return new WaitForSeconds(delay);
        yield return go.FlyToAndDestroy(targetPosition, speed, strength, updateCallback, finishCallback);
    }

    public static IEnumerator FlyToAndDestroy(this GameObject go, Vector3 targetPosition, float speed, float strength = 3, Action updateCallback = null, Action finishCallback = null)
    {
        yield return go.GetOrAddComponent<VisualCloneChip>().StartCoroutine(FlyTowardsAtSpeed(go, targetPosition, speed, strength, updateCallback, finishCallback));
        go.Recycle();
    }

    public static IEnumerator FlyToAndDestroyInTime(this GameObject go, Vector3 targetPosition, float time, float strength = 3, Action updateCallback = null, Action finishCallback = null)
    {
        yield return go.GetOrAddComponent<VisualCloneChip>().StartCoroutine(FlyTowards(go, targetPosition, time, strength, updateCallback, finishCallback));
        go.Recycle();
    }

    public static float SecondsForFlyTowardsAtSpeed(this GameObject subject, Vector3 target, float speed)
    {
        float distance = Vector2.Distance(subject.transform.position, target);
        return distance / speed;
    }

    public static IEnumerator FlyTowardsAtSpeed(this GameObject subject, Vector3 target, float speed, float strength = 3, Action updateCallback = null, Action finishCallback = null)
    {
        float distance = Vector2.Distance(subject.transform.position, target);
        float totalTime = distance / speed;
        return subject.FlyTowards(target, totalTime, strength, updateCallback, finishCallback);
    }

    public static Coroutine StartCoroutineThenCall(this MonoBehaviour subject, IEnumerator method, Action onComplete)
    {
        return subject.StartCoroutine(StartCoroutineThenCallImplementation(method, onComplete));
    }

    private static IEnumerator StartCoroutineThenCallImplementation(IEnumerator method, Action onComplete)
    {
        yield return method;
        onComplete();
    }

    public static IEnumerator FlyTowards(this GameObject subject, Vector3 target, float totalTime, float strength = 3, Action callback = null, Action finishCallback = null)
    {
        Vector3 startPosition = subject.transform.position;
        float time = 0;

        while (subject && time < totalTime)
        {
            subject.transform.position = startPosition.MixInOut(target, time / totalTime, strength);
            time += Time.smoothDeltaTime;

            if (time > totalTime)
            {
                time = totalTime;
            }
            else if (callback != null)
            {
                callback();
            }

            yield return 0;
        }

        if (subject)
        {
            subject.transform.position = target;
        }

        if (finishCallback != null)
        {
            finishCallback();
        }
    }

    public static float SecondsForWeightedFlyTowardsAtSpeed(this GameObject subject, Vector3 weight, Vector3 target, float speed)
    {
        float distance = Vector2.Distance(subject.transform.position, weight) + Vector2.Distance(weight, target);
        return distance / speed;
    }

    public static IEnumerator WeightedFlyTowardsAtSpeed(this GameObject subject, Vector3 weight, Vector3 target, float speed, float weightStrength = 2, float strength = 3, Action callback = null, bool prewarmSingleFrame = false)
    {
        float distance = Vector2.Distance(subject.transform.position, weight) + Vector2.Distance(weight, target);
        float totalTime = distance / speed;
        return subject.WeightedFlyTowards(weight, target, totalTime, weightStrength, strength, callback, prewarmSingleFrame);
    }

    public static IEnumerator WeightedFlyTowards(this GameObject subject, Vector3 weight, Vector3 target, float totalTime, float weightStrength = 2, float strength = 3, Action callback = null, bool prewarmSingleFrame = false)
    {
        Vector3 startPosition = subject.transform.position;
        float time = prewarmSingleFrame ? Time.smoothDeltaTime : 0f;

        while (time < totalTime)
        {
            float percent = time/totalTime;
            Vector3 posA = startPosition.MixOut(weight, percent, weightStrength);
            Vector3 posB = weight.MixIn(target, percent, weightStrength);
            subject.transform.position = posA.MixInOut(posB, percent, strength);
            time += Time.smoothDeltaTime;

            if (time > totalTime)
            {
                time = totalTime;
            }
            else if (callback != null)
            {
                callback();
            }

            yield return 0;
        }

        subject.transform.position = target;
    }

    public static IEnumerator WeightedFlyTowardsAtSpeed(this GameObject subject, ReferenceValue<Vector3> weight, Transform target, float speed, float weightStrength = 2, float strength = 3, Action callback = null, bool prewarmSingleFrame = false)
    {
        float distance = Vector2.Distance(subject.transform.position, weight.Value) + Vector2.Distance(weight.Value, target.position);
        float totalTime = distance / speed;
        return subject.WeightedFlyTowards(weight, target, totalTime, weightStrength, strength, callback, prewarmSingleFrame);
    }

    public static IEnumerator WeightedFlyTowards(this GameObject subject, ReferenceValue<Vector3> weight, Transform target, float totalTime, float weightStrength = 2, float strength = 3, Action callback = null, bool prewarmSingleFrame = false)
    {
        Vector3 startPosition = subject.transform.position;
        float time = prewarmSingleFrame ? Time.smoothDeltaTime : 0f;

        while (time < totalTime && target)
        {
            float percent = time / totalTime;
            Vector3 posA = startPosition.MixOut(weight.Value, percent, weightStrength);
            Vector3 posB = weight.Value.MixIn(target.position, percent, weightStrength);
            subject.transform.position = posA.MixInOut(posB, percent, strength);
            time += Time.smoothDeltaTime;

            if (time > totalTime)
            {
                time = totalTime;
            }
            else if (callback != null)
            {
                callback();
            }

            yield return 0;
        }

        if (subject == null || target == null)
        {
            yield break;
        }

        subject.transform.position = target.position;
    }

    public static IEnumerator WaitForAnimation(this MonoBehaviour self, Animation animation)
    {
        do
        {
            yield return null;
        }
        while (animation.isPlaying);
    }

    public static IEnumerator SplineFly(this GameObject gameObject, Vector3[] to, float time, LeanTweenType easing = LeanTweenType.easeInOutCubic, Action<LTDescr> callback = null)
    {
        LeanTween.init(81);
        LTDescr tween = LeanTween.moveSpline(gameObject, to, time).setEase(easing);

        if (callback != null)
        {
            callback(tween);
        }

        yield return new WaitForSeconds(time);
    }

    public static IEnumerator ResizeTowards(this GameObject subject, float target, float totalTime, float strength = 3, Action callback = null, Action finishCallback = null)
    {
        Vector3 startSize = subject.transform.localScale;
        Vector3 targetSize = startSize * target;
        float time = 0;

        while (subject && time < totalTime)
        {
            subject.transform.localScale = startSize.MixInOut(targetSize, time / totalTime, strength);
            time += Time.smoothDeltaTime;

            if (time > totalTime)
            {
                time = totalTime;
            }
            else if (callback != null)
            {
                callback();
            }

            yield return 0;
        }

        if (subject)
        {
            subject.transform.localScale = targetSize;
        }

        if (finishCallback != null)
        {
            finishCallback();
        }
    }

    public static void SetDrodownValue(this Dropdown dropdown, string value)
    {
        var option = dropdown.options.FirstOrDefault(i => string.Equals(i.text, value));
        if (option != null)
        {
            dropdown.value = dropdown.options.IndexOf(option);
        }
        else
        {
            dropdown.value = 0;
        }
    }

    public static void PopulateDropdownWithEnum(this Dropdown dropdown, Type type)
    {
        if (type.IsEnum)
        {
            dropdown.options.Clear();
            Array values = Enum.GetValues(type);
            foreach (object o in values)
                dropdown.options.Add(new Dropdown.OptionData(o.ToString()));
            dropdown.value = 0;
            dropdown.RefreshShownValue();
        }
    }

    /// <summary>
    /// Repopulates the dropdown.  First value is selected by default.
    /// </summary>
    public static void PopulateDropdownWithValues(this Dropdown dropdown, IEnumerable<string> values)
    {
        dropdown.options.Clear();
        foreach (string val in values)
            dropdown.options.Add(new Dropdown.OptionData(val));
        dropdown.value = 0;
        dropdown.RefreshShownValue();
    }
}
