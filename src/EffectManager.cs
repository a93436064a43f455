/*
 * Loads named particle-effect settings from the "XML/particles" text resource once, in Awake, and
 * registers the component on GameService so other code can play effects by name. Each "particle"
 * element becomes an EffectDescriptor that stores a Resources path and a screen-derived position,
 * keyed by its name attribute. PlayEffect looks up that descriptor, loads and instantiates the
 * prefab, and places it at the stored position or at a position the caller gives. An unknown name
 * or a missing resource gives null rather than an exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Assets.Scripts.Common;
using UnityEngine;

internal class EffectManager : BaseBehaviour
{
    private static Dictionary<string, int> lz;

    /// <summary>
    /// Filled only by ReadXml and keyed by each element's "name" attribute.
    /// </summary>
    private readonly Dictionary<string, EffectDescriptor> _effects =
        new Dictionary<string, EffectDescriptor>(64);

    public EffectManager()
    {
    }

    #region Class EffectDescriptor

    /// <summary>
    /// Holds the attributes of one "particle" element; unset attributes keep the defaults below.
    /// </summary>
    private class EffectDescriptor
    {
        internal string file = null;
        internal bool loop = true;
        internal string name = null;
        internal float period = 0f;
        internal Vector2 position = Vector2.zero;
        internal bool random = false;
        internal bool withoutAcceleration = false;
    }

    #endregion

    /// <summary>
    /// Only the first instance reads the XML and registers itself; a later instance returns early
    /// with an empty dictionary, so its PlayEffect calls return null.
    /// </summary>
    private void Awake()
    {
        var gameService = GameService.instance;
        if (gameService.effectManager != null)
        {
            return;
        }

        ReadXml();

        gameService.effectManager = this;
    }

    /// <summary>
    /// Uses the descriptor's own position, pushed to z = -5.
    /// </summary>
    public GameObject PlayEffect(string effectName)
    {
        EffectDescriptor ed;
        if (effectName == null || !_effects.TryGetValue(effectName, out ed) || ed == null)
        {
            return null;
        }
        Vector3 pos = new Vector3(ed.position.x,ed.position.y,-5);

        return PlayEffect(ed, pos);
    }

    /// <summary>
    /// The caller's position is used as given, z included.
    /// </summary>
    public GameObject PlayEffect(string effectName, Vector3 pos)
    {
        EffectDescriptor ed;
        if (effectName == null || !_effects.TryGetValue(effectName, out ed))
        {
            return null;
        }

        if (ed != null)
        {
            return PlayEffect(ed, pos);
        }
        return null;
    }

    /// <summary>
    /// Returns null when the path does not load or the loaded asset is not a GameObject.
    /// </summary>
    private GameObject PlayEffect(EffectDescriptor ed, Vector3 pos)
    {
        Object loadedRes = Resources.Load(ed.file);
        if (loadedRes != null)
        {
            var go = Instantiate(loadedRes) as GameObject;
            if (go != null)
            {
                go.transform.position = pos;
                return go;
            }
        }
        return null;
    }


    private void ReadXml()
    {
        // If the asset is missing, no effects are registered and every PlayEffect call returns
        // null.
        var txt = Resources.Load("XML/particles") as TextAsset;

        if (txt == null)
        {
            return;
        }

        var stringReader = new StringReader(txt.text);
        var text = stringReader.ReadToEnd();

        var xdoc = new XmlDocument();
        // With no resolver, external DTDs or entities referenced by the text are not fetched.
        xdoc.XmlResolver = null;
        xdoc.LoadXml(text);

        var xnl = xdoc.GetElementsByTagName("particle");

        foreach (XmlNode node in xnl)
        {
            if (node.NodeType == XmlNodeType.Comment)
            {
                continue;
            }

            var ed = new EffectDescriptor();
            foreach (XmlAttribute atr in node.Attributes)
            {
                switch (atr.Name)
                {
                    case "filename":
                        // The ".pyro" extension is stripped because Resources.Load takes a path
                        // without an extension.
                        ed.file = atr.Value.Replace(".pyro", string.Empty);
                        break;
                    case "name":
                        ed.name = atr.Value;
                        break;
                    case "position":
                    case "offset":
                        // Expects two space-separated numbers "x y" and offsets them from (-480,
                        // -320). For example, "100 50" gives (-380, -270). Both attribute names
                        // write the same field.
                        var vecstr = atr.Value.Split(' ');
                        var x = 0f;
                        var y = 0f;
                        x = NumbersParser.ParseFloat(vecstr[0], 0);
                        y = NumbersParser.ParseFloat(vecstr[1], 0);

                        ed.position = new Vector2(-480 + x, -320f + y);
                        break;
                    case "loop":
                        // Only the exact value "-1" turns looping off; any other value keeps the
                        // default true.
                        if (atr.Value == "-1")
                            ed.loop = false;
                        break;
                    case "period":
                        ed.period = NumbersParser.ParseFloat(atr.Value, 0);
                        break;
                    // The attribute's presence alone sets the flag; its value is not read.
                    case "random":
                        ed.random = true;
                        break;
                    case "without_acceleration":
                        ed.withoutAcceleration = true;
                        break;
                }
            }

            // Dictionary.Add throws when the name repeats an earlier element's name or is missing
            // (null key).
            _effects.Add(ed.name, ed);
        }
    }
}
