/*
 * Serializable per-world settings: type, name, level and star counts, sprites, weather and the
 * next world.
 */
using UnityEngine;
using System;

[Serializable]
public class WorldDefinition {

	public WorldTypes worldType;

	public string worldName;

	public int levelCount;

	public int starsPerLevel;

	public string spriteName;

	public string levelSpritePrefix;

	public WorldTypes nextWorld;

	public string weatherName;
}
