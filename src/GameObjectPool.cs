using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps deactivated objects under itself, by object name. On Start each entry's prefab is made
/// count times; Pool takes objects back at any time.
/// </summary>
public class GameObjectPool : MonoBehaviour
{
    [Serializable]
    public class GameObjectPoolEntry
    {
        public GameObject prefab;
        public int count;
    }

    public GameObjectPoolEntry[] entries;

    private Dictionary<string, List<GameObject>> pooled = new Dictionary<string, List<GameObject>>();

    void Start()
    {
        foreach (GameObjectPoolEntry entry in entries)
        {
            for (int i = 0; i < entry.count; i++)
                Pool(Create(entry.prefab));
        }
    }

    /// <summary>
    /// Hands back an active object of that name. When none is pooled, a new one is made from the
    /// entry's prefab if create is true; otherwise the result is null.
    /// </summary>
    public GameObject Get(string name, bool create)
    {
        GameObject gob = null;
        List<GameObject> list;
        if (pooled.TryGetValue(name, out list) && list.Count > 0)
        {
            gob = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }
        else if (create)
        {
            foreach (GameObjectPoolEntry entry in entries)
            {
                if (entry.prefab.name == name)
                    gob = Create(entry.prefab);
            }
        }

        if (gob != null)
            gob.SetActiveRecursively(true);
        return gob;
    }

    /// <summary>
    /// Deactivates the object and keeps it under the pool.
    /// </summary>
    public void Pool(GameObject gob)
    {
        gob.SetActiveRecursively(false);
        gob.transform.parent = transform;

        List<GameObject> list;
        if (!pooled.TryGetValue(gob.name, out list))
        {
            list = new List<GameObject>();
            pooled.Add(gob.name, list);
        }
        list.Add(gob);
    }

    private GameObject Create(GameObject prefab)
    {
        GameObject gob = (GameObject)Instantiate(prefab);
        gob.name = prefab.name;
        return gob;
    }
}
