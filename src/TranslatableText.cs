using UnityEngine;

/// <summary>
/// Shows its language key in the game's language on the text mesh beside it.
/// </summary>
public class TranslatableText : MonoBehaviour
{
    public string key;

    void Awake()
    {
        TranslateThis();
    }

    public void TranslateThis()
    {
        var mesh = GetComponent<tk2dTextMesh>();
        if (mesh == null)
            return;
        if (string.IsNullOrEmpty(key))
            key = mesh.text;
        mesh.text = LanguageDispatcher.instance.GetString(key);
    }
}
