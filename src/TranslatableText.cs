using UnityEngine;

/// <summary>
/// Shows its language key in the game's language on the text mesh beside it; a text the code puts
/// on the mesh later is the new key.
/// </summary>
public class TranslatableText : MonoBehaviour
{
    private string key;
    private string shown;

    void Awake()
    {
        TranslateThis();
    }

    public void TranslateThis()
    {
        var mesh = GetComponent<tk2dTextMesh>();
        if (mesh.text != shown)
            key = mesh.text;
        shown = mesh.text = LanguageDispatcher.instance.GetString(key);
    }
}
