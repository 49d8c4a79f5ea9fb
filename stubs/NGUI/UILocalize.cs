// Stand-in for NGUI's UILocalize: fills the UILabel beside it with the text of key in the current
// language, on Start, when enabled again and when the language changes.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    public string key;
    bool started;

    void Start()
    {
        started = true;
        Localize();
    }

    void OnEnable()
    {
        if (started) Localize();
    }

    public void Localize()
    {
        if (Localization.instance != null) GetComponent<UILabel>().text = Localization.instance.Get(key);
    }
}
