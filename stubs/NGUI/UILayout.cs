// Stand-in for NGUI's layout components: UIRoot, UIPanel, UIAnchor, UIGrid, UITable and
// UIDraggablePanel. Nothing is drawn, so they only hold their settings.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public bool automatic;
    public int manualHeight;
}

public class UIPanel : MonoBehaviour
{
}

public class UIAnchor : MonoBehaviour
{
    public enum Side { TopLeft, Left, Right, Top, Bottom, Center }

    public Side side = Side.Center;
    public Camera uiCamera;
}

public class UIGrid : MonoBehaviour
{
}

public class UITable : MonoBehaviour
{
    public bool repositionNow;
}

public class UIDraggablePanel : MonoBehaviour
{
}
