/*
 * Settings for one world type: the level sprite prefix, the weather name, and missions keyed by
 * string.
 */
using System.Collections.Generic;
using Assets.Scripts.GameModeSceneScripts.GameContentScripts;

internal class WorldDescriptor
{
    public WorldTypes worldType;
    public string levelSpritePrefix;
    public string weatherName;
    public Dictionary<string, MissionDescriptor> missions = new Dictionary<string, MissionDescriptor>();
}
