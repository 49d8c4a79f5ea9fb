// Stand-in for NGUI's button feedback behaviours (UIButtonSound, UIButtonColor, UIButtonScale),
// UIButtonMessage's click trigger and UICursor. Nothing is drawn or played, so they only exist to
// be enabled and disabled.
using UnityEngine;

public class UIButtonSound : MonoBehaviour
{
}

public class UIButtonColor : MonoBehaviour
{
}

public class UIButtonScale : MonoBehaviour
{
}

public class UIButtonMessage : MonoBehaviour
{
    // The game's activities compare it with the event type a click is reported with
    // (ButtonControl sends EventType.MouseDown).
    public static class Trigger
    {
        public const EventType OnClick = EventType.MouseDown;
    }
}

public class UICursor : MonoBehaviour
{
    public void SetHandCursor() { }
    public void SetDefaultCursor() { }
}
