// Stand-in for the 2D Toolkit (tk2d) text mesh and font, written for this project from its callers; not tk2d's code.
// Nothing is drawn: the text is kept, and its size is estimated from its length and the font's
// line height (a character half as wide as a line is high), wrapped at wordWrapWidth; the text is
// anchored lower left. The text mesh tells its renderer that size, so Renderer.bounds reports it.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A font; a view holds it as a component and points text meshes at it.</summary>
public class tk2dFontData : MonoBehaviour
{
    /// <summary>Height of a line of text, in local units.</summary>
    public float lineHeight = 32f;
}

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class tk2dTextMesh : MonoBehaviour
{
    const float DefaultLineHeight = 32f;

    [SerializeField] string _text = "";
    [SerializeField] Color _color = Color.white;
    [SerializeField] tk2dFontData _font;
    [SerializeField] int _wordWrapWidth;
    [SerializeField] Vector3 _scale = Vector3.one;

    public string text { get { return _text; } set { _text = value ?? ""; Commit(); } }
    public Color color { get { return _color; } set { _color = value; } }
    public tk2dFontData font { get { return _font; } set { _font = value; Commit(); } }
    /// <summary>Lines break at words to stay within this width (local units); 0 never wraps.</summary>
    public int wordWrapWidth { get { return _wordWrapWidth; } set { _wordWrapWidth = value; Commit(); } }
    public Vector3 scale { get { return _scale; } set { _scale = value; Commit(); } }
    public int SortingOrder { get { return renderer.sortingOrder; } set { renderer.sortingOrder = value; } }

    void Awake() { Commit(); }

    /// <summary>Applies the changes: the renderer's bounds follow the text.</summary>
    public void Commit()
    {
        var r = GetComponent<Renderer>();
        if (r != null) r.localBounds = () => GetEstimatedMeshBoundsForString(_text);
    }

    /// <summary>The local bounds that str would take in this text mesh, its scale included.</summary>
    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        float lineHeight = _font != null ? _font.lineHeight : DefaultLineHeight;
        float charWidth = lineHeight * 0.5f;
        int wrapChars = _wordWrapWidth > 0 ? Math.Max(1, (int)(_wordWrapWidth / charWidth)) : int.MaxValue;
        int lines = 0, widest = 0;
        foreach (var line in (str ?? "").Split('\n'))
            foreach (var l in Wrap(line, wrapChars))
            {
                lines++;
                widest = Math.Max(widest, l);
            }
        var size = Vector3.Scale(new Vector3(widest * charWidth, lines * lineHeight, 0f), _scale);
        return new Bounds(size * 0.5f, new Vector3(Math.Abs(size.x), Math.Abs(size.y), 0f));
    }

    /// <summary>The lengths of the lines that one line of text wraps into.</summary>
    static IEnumerable<int> Wrap(string line, int maxChars)
    {
        int length = 0;
        foreach (var word in line.Split(' '))
        {
            int add = length == 0 ? word.Length : length + 1 + word.Length;
            if (length > 0 && add > maxChars)
            {
                yield return length;
                length = word.Length;
            }
            else length = add;
        }
        yield return length;
    }
}
