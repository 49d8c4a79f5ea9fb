/*
 * Assigns physic materials to child mesh colliders by matching substrings in object names.
 */
using UnityEngine;

[ExecuteInEditMode]
public class test : MonoBehaviour {

    public PhysicMaterial[] materials;

    /// <summary>
    /// OnGUI runs on every GUI event, and in edit mode too, so assignments keep being reapplied.
    /// </summary>
    void OnGUI () 
	{
        Collider[] mc = transform.gameObject.GetComponentsInChildren<MeshCollider>();

        foreach (Collider c in mc)
        {
            // The checks are separate ifs, so the last match wins: "Road Sand" ends with
            // materials[2].
            if (c.transform.name.Contains("Road ") || c.transform.name.Contains("Wall") || c.transform.name.Contains("Cerb") || c.transform.name.Contains("RoadGreen") || c.transform.name.Contains("RoadTile"))
            {
                // The materials array is read at indices 0 (road and wall), 1 (grass) and 2
                // (sand).
                c.material = materials[0];
            }
            if (c.transform.name.Contains("Grass") || c.transform.name.Contains("RoadToGrass"))
            {
                c.material = materials[1];
            }
            if (c.transform.name.Contains("Sand"))
            {
                c.material = materials[2];
            }
        }
	}
}
