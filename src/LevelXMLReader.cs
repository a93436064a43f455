/*
 * Read loads one world's asset and takes the world attributes. It then builds a MissionDescriptor
 * for each mission element, with its awards, per-medal consumables and waves, keyed by mission id.
 * The Int, Float, Ints and ColorOf helpers parse with the invariant culture, and Int and Float
 * fall back to the default passed in when the attribute is missing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Reads a world's missions and their waves from XML/Missions/world_{WorldTypes}:
/// a world element (levelSpritePrefix, weather) holding mission elements (id, title, map, lives,
/// money, gold, silver, opens, subLevel) with awards (money, mcoins: one value per medal, bronze
/// first), consumables (per medal: medkit, resurrection, fireworks, airstrike) and waves of
/// subwaves (type, count, delta, path, start, boss, random, health, hitPower, attackSpeed, speed,
/// money, carry, color).
/// </summary>
internal static class LevelXMLReader
{
    public static WorldDescriptor Read(WorldTypes world)
    {
        var descriptor = new WorldDescriptor { worldType = world };
        var asset = Resources.Load<TextAsset>("XML/Missions/world_" + world);
        // A world without an asset gets an empty descriptor that carries only its worldType.
        if (asset == null)
            return descriptor;
        var doc = new XmlDocument();
        doc.LoadXml(asset.text);
        var root = doc.DocumentElement;
        descriptor.levelSpritePrefix = root.GetAttribute("levelSpritePrefix");
        descriptor.weatherName = root.GetAttribute("weather");
        // GetElementsByTagName searches all descendants, here and in the loops below, not only
        // direct children.
        foreach (XmlElement m in root.GetElementsByTagName("mission"))
        {
            // Defaults for absent attributes are 20 lives, 0 starting money, a gold threshold of
            // 0.95 and a silver threshold of 0.5. opens="a b" gives two ids; no opens attribute
            // gives none.
            var mission = new MissionDescriptor
            {
                MissionID = m.GetAttribute("id"),
                MissionTitle = m.GetAttribute("title"),
                WorldType = world,
                IsSubLevel = m.GetAttribute("subLevel") == "true",
                mapPrefabName = m.GetAttribute("map"),
                livesCount = Int(m, "lives", 20),
                moneyStart = Int(m, "money", 0),
                goldMedalLivesCoefThresholt = Float(m, "gold", 0.95f),
                silverMedalLivesCoefThresholt = Float(m, "silver", 0.5f),
                openedLevels = m.GetAttribute("opens").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            };
            // If there are several awards elements, the last one's lists win; a missing money or
            // mcoins attribute gives an empty list.
            foreach (XmlElement a in m.GetElementsByTagName("awards"))
            {
                mission.moneyFinishAwards = Ints(a.GetAttribute("money"));
                mission.mcoinsFinishAwards = Ints(a.GetAttribute("mcoins"));
            }
            int tier = 0;
            // tier follows document order, so the first consumables element goes to index 0; every
            // index reached must already exist in consumablesFinishAwards.
            foreach (XmlElement c in m.GetElementsByTagName("consumables"))
                mission.consumablesFinishAwards[tier++] = new ConsumablesAwards
                {
                    medkit = Int(c, "medkit", 0),
                    resurrection = Int(c, "resurrection", 0),
                    fireworks = Int(c, "fireworks", 0),
                    airstrike = Int(c, "airstrike", 0)
                };
            // Slots that no element filled get all-zero awards, so every slot holds an object.
            for (int i = 0; i < mission.consumablesFinishAwards.Count; i++)
                if (mission.consumablesFinishAwards[i] == null)
                    mission.consumablesFinishAwards[i] = new ConsumablesAwards();
            foreach (XmlElement w in m.GetElementsByTagName("wave"))
            {
                var wave = new Wave();
                // type must spell an EnemyType name exactly, such as dogwalker, or Enum.Parse
                // throws. The other attributes default to count 1, delta 1, start 0, path 0, every
                // factor 1, carry 1 and white.
                foreach (XmlElement s in w.GetElementsByTagName("subwave"))
                    wave.subWaves.Add(new SubWave
                    {
                        type = (EnemyType)Enum.Parse(typeof(EnemyType), s.GetAttribute("type")),
                        count = Int(s, "count", 1),
                        deltaTime = Float(s, "delta", 1f),
                        pathId = Int(s, "path", 0),
                        startTime = Float(s, "start", 0f),
                        boss = s.GetAttribute("boss") == "true",
                        random = Int(s, "random", 0),
                        factorHealth = Float(s, "health", 1f),
                        factorHitPower = Float(s, "hitPower", 1f),
                        factorSpeedAttack = Float(s, "attackSpeed", 1f),
                        factorSpeedMove = Float(s, "speed", 1f),
                        factorMoney = Float(s, "money", 1f),
                        carry_probability = Float(s, "carry", 1f),
                        color = s.HasAttribute("color") ? ColorOf(s.GetAttribute("color")) : Color.white
                    });
                mission.waves.Add(wave);
            }
            // A repeated id replaces the earlier mission.
            descriptor.missions[mission.MissionID] = mission;
        }
        return descriptor;
    }

    private static int Int(XmlElement e, string name, int def)
    {
        return e.HasAttribute(name) ? int.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture) : def;
    }

    private static float Float(XmlElement e, string name, float def)
    {
        return e.HasAttribute(name) ? float.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture) : def;
    }

    private static System.Collections.Generic.List<int> Ints(string s)
    {
        // "10  20 30" gives [10, 20, 30]; the empty entries from extra spaces are dropped.
        return s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToList();
    }

    private static Color ColorOf(string s)
    {
        var f = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        // "1 0.5 0" gives (1, 0.5, 0, 1), with alpha defaulting to 1; fewer than three numbers
        // throws.
        return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
    }
}
