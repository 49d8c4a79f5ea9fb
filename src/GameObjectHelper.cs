using UnityEngine;

public static class GameObjectHelper
{
    /// <summary>
    /// True when the topmost parent of the object (the object itself when it has none) carries the
    /// tag, e.g. a collider that is a child of the bus tagged Player.
    /// </summary>
    public static bool FindTagInRootParent(GameObject gameObject, string tag)
    {
        Transform root = gameObject.transform;
        while (root.parent != null)
            root = root.parent;
        return root.tag == tag;
    }
}
