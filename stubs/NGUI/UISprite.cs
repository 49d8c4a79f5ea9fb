// Stand-in for NGUI's UISprite and UISlicedSprite: an atlas sprite widget (kept, not drawn).
using UnityEngine;

public class UISprite : MonoBehaviour
{
    public string spriteName = "";
    public Color color = Color.white;

    // Nothing is drawn, so there is no geometry to rebuild or resize.
    public void MarkAsChanged() { }
    public void MakePixelPerfect() { }
}

public class UISlicedSprite : UISprite
{
}
