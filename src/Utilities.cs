/*
 * Static helpers for a Unity project: searching GameObject hierarchies for components, names and
 * tags, setting layers and transforms down a hierarchy, shuffling lists, converting Unix
 * millisecond timestamps, copying fields or properties by reflection, and turning identifiers into
 * readable labels. Most hierarchy helpers search downward with GetComponentsInChildren, walk
 * upward through Transform.parent, or combine the two. The methods keep no state between calls, so
 * they can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine;

public class Utilities
{
    static MatchEvaluator ml;
    public static T FindObjectOfType<T>() where T : Behaviour
    {
        return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
    }

    public static T[] FindObjectsOfType<T>() where T : Behaviour
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(T)) as T[];
    }

    public static T[] FindObjectsOfTypeAll<T>() where T : Behaviour
    {
        return Resources.FindObjectsOfTypeAll(typeof(T)) as T[];
    }

    public static T GetComponentInChildren<T>(GameObject source) where T : MonoBehaviour
    {
        // Passing true includes inactive children. Unity also checks the source itself first, so
        // the result can be a component on source rather than on a child.
        T[] list = source.GetComponentsInChildren<T>(true);
        if (list == null)
        {
            return null;
        }

        if (list.Length == 0)
        {
            return null;
        }

        return list[0];
    }

    /// <summary>
    /// Subtracts the converted price from the reward. For example, price 3, reward 100 and
    /// conversion 10 give 100 - 30 = 70; a negative result means the converted price exceeds the
    /// reward.
    /// </summary>
    public static int CalculateFreeAmount(int price, int reward, int conversion)
    {
        return reward - price * conversion;
    }

    public static T GetComponentInParent<T>(GameObject source) where T : MonoBehaviour
    {
        T comp = null;

        // Starting at the parent means a component on source itself is never returned, and an
        // object with no parent yields null.
        Transform parent = source.transform.parent;
        if (parent != null)
        {
            do
            {
                comp = parent.GetComponent<T>();
                // The loop ends at the first ancestor holding T, or after checking the root.
                parent = parent.parent;
            } while (parent != null && comp == null);
        }

        return comp;
    }

    public static T GetComponentInSelfOrChildren<T>(GameObject source) where T : MonoBehaviour
    {
        // Self is checked first; the overload used next, without the flag, skips inactive
        // children.
        T comp = source.GetComponent<T>();
        if (comp == null)
        {
            comp = source.GetComponentInChildren<T>();
        }

        return comp;
    }

    public static T[] GetComponentsInChildrenNonRecursive<T>(GameObject source, bool includeInactive) where T : MonoBehaviour
    {
        List<T> comps = new List<T>();
        // Only direct children are examined, one level deep. The result is an empty array, not
        // null, when nothing matches.
        for (int i = 0; i < source.transform.childCount; ++i)
        {
            GameObject child = source.transform.GetChild(i).gameObject;
            if (includeInactive || child.activeSelf)
            {
                T comp = child.GetComponent<T>();
                if (comp)
                {
                    comps.Add(comp);
                }
            }
        }

        return comps.ToArray();
    }

    /// <summary>
    /// Searches self and descendants first, then walks up from the parent, returning the nearest
    /// matching ancestor or null.
    /// </summary>
    public static T FindComponentInTree<T>(MonoBehaviour source) where T : MonoBehaviour
    {
        T comp = GetComponentInSelfOrChildren<T>(source.gameObject);
        if (comp == null)
        {
            Transform current = source.transform.parent;
            while (current != null)
            {
                comp = current.GetComponent<T>();
                if (comp != null)
                {
                    break;
                }
                current = current.transform.parent;
            }

        }
        return comp;
    }

    /// <summary>
    /// Same search order as the MonoBehaviour overload, done inline from a GameObject.
    /// </summary>
    public static T FindComponentInTree<T>(GameObject source) where T : MonoBehaviour
    {
        T comp = source.GetComponent<T>();
        if (comp == null)
        {
            comp = source.GetComponentInChildren<T>();
        }

        if (comp == null)
        {
            Transform current = source.transform.parent;
            while (current != null)
            {
                comp = current.GetComponent<T>();
                if (comp != null)
                {
                    break;
                }
                current = current.transform.parent;
            }
        }

        return comp;
    }

    public static GameObject FindInChildren(GameObject source, string name)
    {
        // Includes inactive objects and source itself, returning the first match in Unity's order,
        // so with duplicate names the earliest one wins.
        Transform[] children = source.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in children)
        {
            if (t.name == name)
            {
                return t.gameObject;
            }
        }

        return null;
    }

    public static GameObject FindTagInChildren(GameObject source, string tag)
    {
        Transform[] children = source.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in children)
        {
            // Tags are compared by string equality; null is returned when nothing matches.
            if (t.tag == tag)
            {
                return t.gameObject;
            }
        }

        return null;
    }

#pragma warning disable 168

    /// <summary>
    /// Passing a variable here counts as a use of it, with warning 168 disabled around the method.
    /// </summary>
    public static void Unused<T>(T unusedVariable)
    {
    }

#pragma warning restore 168

    /// <summary>
    /// In-place Fisher-Yates shuffle. Each pass picks k from 0 to n inclusive (the integer Range
    /// excludes its max, hence n + 1) and swaps it into slot n. For three items, slot 2 takes any
    /// of 0..2, then slot 1 any of 0..1. Lists of zero or one item are untouched.
    /// </summary>
    public static void Shuffle<T>(List<T> list)
    {
        int n = list.Count;

        while (n > 1)
        {
            n--;
            int k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void SetLayerRecursively(GameObject obj, string layerName)
    {
        if (layerName != null)
        {
            // NameToLayer returns -1 for an unknown name, and the check keeps the value within
            // Unity's 32 layers, so a null or unknown name leaves the hierarchy unchanged.
            int newLayer = LayerMask.NameToLayer(layerName);
            if (newLayer > -1 && newLayer < 32)
            {
                SetLayerRecursively(obj, newLayer);
            }
        }
    }

    /// <summary>
    /// Sets the layer depth-first on obj and every descendant, inactive ones included; a null obj
    /// is ignored.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            Transform child = obj.transform.GetChild(i);
            if (null == child)
            {
                continue;
            }

            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// Landscape means width strictly greater than height, so a square screen counts as not
    /// landscape.
    /// </summary>
    public static bool GetIsLandscape()
    {
        if (Application.isPlaying)
        {
            return Screen.width > Screen.height;
        }

        return Screen.width > Screen.height;
    }

    public static string GetGameObjectPath(GameObject obj)
    {
        // Prefixes each ancestor while walking to the root. For example, "Button" under "Panel"
        // under "Canvas" gives "Canvas/Panel/Button".
        string path = obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = obj.name + "/" + path;
        }
        return path;
    }

    public static string GetGameObjectPath(GameObject obj, string seperator)
    {
        // Same walk with a caller-chosen separator, so "." gives "Canvas.Panel.Button".
        string path = obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = obj.name + seperator + path;
        }
        return path;
    }

    public static void ResetTransformToIdentity(Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Must be run with StartCoroutine; it unloads only after the next fixed update has passed.
    /// </summary>
    public static IEnumerator UnloadUnusedAssetsNextFrame()
    {
        yield return new WaitForFixedUpdate();
        Resources.UnloadUnusedAssets();
    }
    public static void ParentAndRetainLocalTransform(Transform child, Transform parent)
    {
        // Local values are saved first because assigning parent keeps the world pose and rewrites
        // the local values. Restoring them places the child at the same offsets relative to its
        // new parent.
        Vector3 position = child.localPosition;
        Quaternion rotation = child.localRotation;
        Vector3 scale = child.localScale;

        child.parent = parent;
        child.localPosition = position;
        child.localRotation = rotation;
        child.localScale = scale;
    }

    public static DateTime FromUnixTime(long unixTime)
    {
        // The input is milliseconds, not seconds, since the Unix epoch in UTC, so 1000 gives one
        // second past the epoch.
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return epoch.AddMilliseconds(unixTime);
    }

    public static long ToUnixTime(DateTime date)
    {
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Inverse of FromUnixTime in milliseconds. The subtraction ignores DateTimeKind, so the
        // date's clock value is read as UTC, and Convert rounds any fractional millisecond.
        return Convert.ToInt64((date - epoch).TotalMilliseconds);
    }

    public static bool EnsureComponent<T>(GameObject obj) where T : MonoBehaviour
    {
        // Returns true only when T had to be added, and false when one was already present.
        if (obj.GetComponent<T>() == null)
        {
            obj.AddComponent<T>();
            return true;
        }

        return false;
    }

    /// <summary>
    /// This function will return true if the passed in GameObject, or it's parent hierarchy has a scale 
    /// of zero. Useful for UI hit detection where tweening scale to zero can help achieve animation effects.
    /// </summary>
    public static bool HasZeroScale(GameObject objectToCheck)
    {
        // Walks from the object up to the root. Only an exact zero vector counts, so a single zero
        // axis does not.
        Transform transform = objectToCheck.transform;
        while (transform != null)
        {
            if (transform.localScale == Vector3.zero)
            {
                return true;
            }

            transform = transform.parent;
        }

        return false;
    }

    public static void ShallowCopy<T>(T source, T destination)
    {
        BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        // Fields are looked up by name on T, so source fields declared only on a subtype of T are
        // skipped.
        Dictionary<string, FieldInfo> dstFields = typeof(T).GetFields(bindingFlags).ToDictionary(f => f.Name);
        FieldInfo[] sourceFields = source.GetType().GetFields(bindingFlags);

        foreach (FieldInfo f in sourceFields)
        {
            if (dstFields.ContainsKey(f.Name))
            {
                // Values are assigned as they are, so reference-type fields end up pointing at the
                // same objects in both instances.
                dstFields[f.Name].SetValue(destination, f.GetValue(source));
            }
        }
    }

    public static void DeepCopy<T>(T original, T destination) where T : Component
    {
        Type type = original.GetType();
        // DeclaredOnly limits copying to members declared on the runtime type itself; inherited
        // members are not copied.
        BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        PropertyInfo[] properties = type.GetProperties(bindingFlags);
        foreach (PropertyInfo propertyInfo in properties)
        {
            if (propertyInfo.CanWrite)
            {
                try
                {
                    // Properties whose getter or setter throws are skipped silently; fields below
                    // have no such guard.
                    propertyInfo.SetValue(destination, propertyInfo.GetValue(original, null), null);
                }
                catch
                {
                }
            }
        }

        FieldInfo[] fields = type.GetFields(bindingFlags);
        foreach (FieldInfo fieldInfo in fields)
        {
            fieldInfo.SetValue(destination, fieldInfo.GetValue(original));
        }
    }

    public static string FormatVariableName(string name)
    {
        // First inserts a space at each lower-to-upper boundary, then removes a leading underscore
        // prefix, optionally preceded by c, m or s, and capitalises the next letter. For example,
        // "m_maxHealth" becomes "m_max Health", then "Max Health", while "maxHealth" becomes "max
        // Health".
        string result = Regex.Replace(name, "([a-z])([A-Z])", "$1 $2");
        return Regex.Replace(result, @"^[cms]?_([a-z])", m =>
            m.Success ? m.Groups[1].ToString().ToUpper() : string.Empty);
    }

    public static IEnumerator WaitForRealSeconds(float time)
    {
        // Uses unscaled real time, so the wait still ends while Time.timeScale is zero. A zero or
        // negative time finishes without yielding a frame.
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }
}
