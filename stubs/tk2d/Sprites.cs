// Stand-in for the 2D Toolkit (tk2d) sprites, written for this project from its callers; not tk2d's code.
// There is no art: a sprite collection is a named list of sprite names, a name asked for that is
// not in it yet is added, and every sprite is a blank 64x64 square (local units) centred on its
// object. The sprite tells its renderer its size, so Renderer.bounds reports it.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One blank sprite of a collection: a 64x64 square, one local unit a texel.</summary>
[Serializable]
public class tk2dSpriteDefinition
{
    internal const float Size = 64f;
    const float H = Size / 2f;

    public string name = "";
    public Vector2 texelSize = Vector2.one;
    /// <summary>The quad's corners: lower left, lower right, upper left, upper right.</summary>
    public Vector3[] positions = { new Vector3(-H, -H, 0f), new Vector3(H, -H, 0f), new Vector3(-H, H, 0f), new Vector3(H, H, 0f) };
    public Vector2[] uvs = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
    /// <summary>Centre and size of the untrimmed sprite.</summary>
    public Vector3[] untrimmedBoundsData = { Vector3.zero, new Vector3(Size, Size, 0f) };
}

/// <summary>A named list of sprite names; every name exists (a new one is added, blank).</summary>
public class tk2dSpriteCollectionData : UnityEngine.Object
{
    /// <summary>The collection of every sprite that was not given another; id 0 is "blank".</summary>
    internal static readonly tk2dSpriteCollectionData Default = new tk2dSpriteCollectionData("default");

    readonly List<tk2dSpriteDefinition> sprites = new List<tk2dSpriteDefinition>();
    public bool premultipliedAlpha;

    tk2dSpriteCollectionData(string name)
    {
        this.name = name;
        GetSpriteIdByName("blank");
    }

    public int GetSpriteIdByName(string name)
    {
        name = name ?? "";
        int id = sprites.FindIndex(d => d.name == name);
        if (id >= 0) return id;
        sprites.Add(new tk2dSpriteDefinition { name = name });
        return sprites.Count - 1;
    }

    internal tk2dSpriteDefinition Definition(int id)
    {
        return sprites[Mathf.Clamp(id, 0, sprites.Count - 1)];
    }
}

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
    [SerializeField] tk2dSpriteCollectionData collection;
    [SerializeField] int _spriteId;
    [SerializeField] protected Color _color = Color.white;
    [SerializeField] Vector3 _scale = Vector3.one;

    public tk2dSpriteCollectionData Collection
    {
        get { return (object)collection != null ? collection : (collection = tk2dSpriteCollectionData.Default); }
    }

    protected tk2dSpriteCollectionData collectionInst { get { return Collection; } }

    public int spriteId { get { return _spriteId; } set { _spriteId = value; Changed(); } }

    /// <summary>The shown sprite by name (what a view sets).</summary>
    public string spriteName { get { return CurrentSprite.name; } set { SetSprite(value); } }

    public tk2dSpriteDefinition CurrentSprite { get { return Collection.Definition(_spriteId); } }

    public Color color { get { return _color; } set { _color = value; } }

    public Vector3 scale { get { return _scale; } set { _scale = value; Changed(); } }

    public int SortingOrder { get { return renderer.sortingOrder; } set { renderer.sortingOrder = value; } }

    public void SetSprite(string spriteName) { spriteId = Collection.GetSpriteIdByName(spriteName); }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        spriteId = newSpriteId;
    }

    public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }

    /// <summary>The sprite's bounds in local space, its scale included.</summary>
    public Bounds GetBounds() { return LocalBounds(); }

    /// <summary>Builds the mesh; a plain sprite has nothing to build without art.</summary>
    public virtual void Build() { }

    void Awake() { Changed(); }

    internal void Changed()
    {
        var r = GetComponent<Renderer>();
        if (r != null) r.localBounds = LocalBounds;
        Build();
    }

    internal virtual Bounds LocalBounds()
    {
        var ub = CurrentSprite.untrimmedBoundsData;
        return new Bounds(Vector3.Scale(ub[0], _scale), Abs(Vector3.Scale(ub[1], _scale)));
    }

    /// <summary>A rectangle of dims texels from the object's origin up and right (sliced, tiled).</summary>
    internal Bounds RectBounds(Vector2 dims)
    {
        var t = CurrentSprite.texelSize;
        var size = Vector3.Scale(new Vector3(dims.x * t.x, dims.y * t.y, 0f), _scale);
        return new Bounds(size * 0.5f, Abs(size));
    }

    static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
}

public class tk2dSprite : tk2dBaseSprite { }

/// <summary>A sprite stretched to dimensions (texels) with its borders kept; anchored lower left.</summary>
public class tk2dSlicedSprite : tk2dBaseSprite
{
    protected Vector3[] meshVertices;
    protected Vector2[] meshUvs;
    protected Color32[] meshColors;
    protected Vector3[] meshNormals;
    protected Vector4[] meshTangents;
    protected int[] meshIndices;

    [SerializeField] Vector2 _dimensions = new Vector2(tk2dSpriteDefinition.Size, tk2dSpriteDefinition.Size);
    /// <summary>The borders, as parts (0..1) of the sprite.</summary>
    public float borderLeft = 0.2f, borderRight = 0.2f, borderTop = 0.2f, borderBottom = 0.2f;

    public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; Changed(); } }

    /// <summary>One quad over the whole rectangle (the borders would only matter to art).</summary>
    public override void Build()
    {
        var t = CurrentSprite.texelSize;
        float w = _dimensions.x * t.x, h = _dimensions.y * t.y;
        meshVertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(w, 0f, 0f), new Vector3(0f, h, 0f), new Vector3(w, h, 0f) };
        for (int i = 0; i < meshVertices.Length; i++) meshVertices[i] = Vector3.Scale(meshVertices[i], scale);
        meshUvs = (Vector2[])CurrentSprite.uvs.Clone();
        meshColors = new Color32[4];
        tk2dSpriteGeomGen.SetSpriteColors(meshColors, 0, 4, _color, collectionInst.premultipliedAlpha);
        meshIndices = new[] { 0, 3, 1, 2, 3, 0 };
        meshNormals = new Vector3[0];
        meshTangents = new Vector4[0];
        GetComponent<MeshFilter>().mesh = new Mesh { vertices = meshVertices, uv = meshUvs, colors32 = meshColors, triangles = meshIndices };
    }

    internal override Bounds LocalBounds() { return RectBounds(_dimensions); }
}

/// <summary>A sprite repeated over dimensions (texels); anchored lower left.</summary>
public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(tk2dSpriteDefinition.Size, tk2dSpriteDefinition.Size);

    internal override Bounds LocalBounds() { return RectBounds(_dimensions); }
}

/// <summary>A sprite of which only ClipRect (parts 0..1 of it, from the lower left) shows.</summary>
public class tk2dClippedSprite : tk2dBaseSprite
{
    [SerializeField] Rect _clipRect = new Rect(0f, 0f, 1f, 1f);

    public Rect ClipRect { get { return _clipRect; } set { _clipRect = value; Changed(); } }

    internal override Bounds LocalBounds()
    {
        var b = base.LocalBounds();
        Vector3 min = b.min, size = b.size;
        float x0 = Mathf.Clamp01(_clipRect.xMin), x1 = Mathf.Clamp01(_clipRect.xMax);
        float y0 = Mathf.Clamp01(_clipRect.yMin), y1 = Mathf.Clamp01(_clipRect.yMax);
        b.SetMinMax(new Vector3(min.x + size.x * x0, min.y + size.y * y0, min.z),
                    new Vector3(min.x + size.x * Mathf.Max(x0, x1), min.y + size.y * Mathf.Max(y0, y1), b.max.z));
        return b;
    }
}

public static class tk2dSpriteGeomGen
{
    /// <summary>Gives numVertices colours from offset the colour c (its alpha multiplied in if premulAlpha).</summary>
    public static void SetSpriteColors(Color32[] dest, int offset, int numVertices, Color c, bool premulAlpha)
    {
        if (premulAlpha) c = new Color(c.r * c.a, c.g * c.a, c.b * c.a, c.a);
        Color32 c32 = c;
        for (int i = 0; i < numVertices; i++) dest[offset + i] = c32;
    }
}
