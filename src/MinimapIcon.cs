using UnityEngine;

/// <summary>
/// A point's icon for a minimap: the materials drawn inside the map and at its edge when the
/// point is out of bounds (and showIfOutBounds), made on Awake unless assigned.
/// </summary>
public class MinimapIcon : MonoBehaviour
{
    public Material IconMaterial;
    public Material IconOutBoundsMaterial;
    public bool showIfOutBounds;
    public bool IconEnabled;

    void Awake()
    {
        if (IconMaterial == null)
            IconMaterial = new Material(Shader.Find("Diffuse"));
        if (IconOutBoundsMaterial == null)
            IconOutBoundsMaterial = new Material(Shader.Find("Diffuse"));
    }
}
