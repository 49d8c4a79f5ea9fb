// Stand-in for NGUI's UILabel: a text widget (kept, not drawn).
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}
