// Stand-in for NGUI's NGUITools: adding children to UI objects.
using UnityEngine;

public static class NGUITools
{
    // The copy goes under the parent at local position zero, with the prefab's rotation and
    // scale and the parent's layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        return Add(parent, prefab, false);
    }

    // As AddChild, keeping the prefab's local position too.
    public static GameObject AddChildLocalPos(GameObject parent, GameObject prefab)
    {
        return Add(parent, prefab, true);
    }

    // A new child named after T, carrying a T.
    public static T AddChild<T>(GameObject parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        Place(go.transform, parent, Vector3.zero, Quaternion.identity, Vector3.one);
        return go.AddComponent<T>();
    }

    static GameObject Add(GameObject parent, GameObject prefab, bool keepPosition)
    {
        Transform p = prefab.transform;
        GameObject go = (GameObject)Object.Instantiate(prefab);
        Place(go.transform, parent, keepPosition ? p.localPosition : Vector3.zero, p.localRotation, p.localScale);
        return go;
    }

    static void Place(Transform t, GameObject parent, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        t.parent = parent.transform;
        t.localPosition = position;
        t.localRotation = rotation;
        t.localScale = scale;
        t.gameObject.layer = parent.layer;
    }
}
