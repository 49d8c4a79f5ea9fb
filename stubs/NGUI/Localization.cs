// Stand-in for NGUI's Localization: the texts of the current language, read from the text asset
// Resources "Localization/<language>" ("KEY = value" lines).
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
    public static Localization instance { get; private set; }

    public string startingLanguage = "English";
    string language;
    Dictionary<string, string> texts;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        currentLanguage = startingLanguage;
    }

    // Setting a language with no text asset keeps the current one.
    public string currentLanguage
    {
        get { return language; }
        set
        {
            TextAsset asset = Resources.Load("Localization/" + value, typeof(TextAsset)) as TextAsset;
            if (asset == null) return;
            language = value;
            texts = new Dictionary<string, string>();
            foreach (string line in asset.text.Split('\n'))
            {
                int i = line.IndexOf('=');
                if (i > 0) texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            foreach (UILocalize l in FindObjectsOfType(typeof(UILocalize))) l.Localize();
        }
    }

    // The key itself when the language has no such text.
    public string Get(string key)
    {
        string text;
        return texts != null && texts.TryGetValue(key, out text) ? text : key;
    }
}
