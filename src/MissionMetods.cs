/*
 * Holds lazily built static lookup tables for missions. One maps a world and an old level enum to
 * a new level name, read once from an XML resource. The other holds per-world descriptors, read
 * through LevelXMLReader for each active world on first access. Mission lookups search every
 * loaded world descriptor by mission name, and ReloadWorld replaces one world's descriptor in
 * place.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;


static class MissionMetods
{
    public static WorldTypes[] ActiveWorlds = new [] { WorldTypes.USA, WorldTypes.Russia, WorldTypes.Europe };
    private static Dictionary<WorldTypes, Dictionary<LevelTypes, string>> _oldLevelNamesToNew;
    public static string GetLevelName(LevelTypes level, WorldTypes world = WorldTypes.FirstBlood)
    {
        // The XML is parsed only on the first call. Each child of root is named after a WorldTypes
        // value and holds elements with enumName and newName attributes; a name that matches no
        // enum value makes Enum.Parse throw.
        if (_oldLevelNamesToNew == null)
        {
            _oldLevelNamesToNew = new Dictionary<WorldTypes, Dictionary<LevelTypes, string>>();
            TextAsset textAsset = Resources.Load<TextAsset>("XML/Missions/oldMissionFormatToNew");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(textAsset.text);

            XmlNode root = doc.GetElementsByTagName("root")[0];
            foreach (XmlNode node in root)
            {
                WorldTypes w = (WorldTypes) System.Enum.Parse(typeof(WorldTypes), node.Name);
                _oldLevelNamesToNew[w] = new Dictionary<LevelTypes, string>();
                foreach (XmlNode levelNode in node)
                {
                    LevelTypes l = (LevelTypes)System.Enum.Parse(typeof(LevelTypes), levelNode.Attributes["enumName"].Value);
                    _oldLevelNamesToNew[w][l] = levelNode.Attributes["newName"].Value;
                }
            }
            Resources.UnloadAsset(textAsset);
        }
        // An unknown world or level is logged and yields string.Empty rather than throwing.
        if (!_oldLevelNamesToNew.ContainsKey(world) || !_oldLevelNamesToNew[world].ContainsKey(level))
        {
            Debug.LogError(string.Format("can't find new name for level {0} {1}", world, level));
            return string.Empty;
        }
        return _oldLevelNamesToNew[world][level];
    }

    private static Dictionary<WorldTypes, WorldDescriptor> _worldDescriptors;

    private static Dictionary<WorldTypes, WorldDescriptor> WorldDescriptors
    {
        get
        {
            if (_worldDescriptors == null)
            {
                // The field is assigned before the loop so that ReloadWorld, which goes back
                // through this property, finds the new dictionary instead of building it again.
                _worldDescriptors = new Dictionary<WorldTypes, WorldDescriptor>();
                foreach (WorldTypes type in ActiveWorlds)
                {
                    ReloadWorld(type);
                }
            }
            return _worldDescriptors;
        }
    }

    public static MissionDescriptor GetMissionDescriptor(string name)
    {
        foreach (WorldDescriptor wd in WorldDescriptors.Values)
        {
            if (wd.missions.ContainsKey(name))
            {
                return wd.missions[name];
            }
        }
        return null;
    }

    public static WorldDescriptor GetWorldDescriptor(string missionName)
    {
        foreach (WorldDescriptor wd in WorldDescriptors.Values)
        {
            if (wd.missions.ContainsKey(missionName))
            {
                return wd;
            }
        }
        return null;
    }

    public static WorldDescriptor GetWorldDescriptor(WorldTypes type)
    {
        // Throws KeyNotFoundException for a world that is not active and was never passed to
        // ReloadWorld.
        return WorldDescriptors[type];
    }

    public static void ReloadWorld(WorldTypes type)
    {
        WorldDescriptors[type] = LevelXMLReader.Read(type);
    }
}
