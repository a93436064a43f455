/*
 * Builds the shop catalogue from text assets loaded through Resources. It produces three things: a
 * tree of tower upgrades taken from an XML hierarchy and merged with per-level stats from a CSV
 * table, a flat list of castle upgrades with five levels each, and a list of bonus offers. Read
 * loads the CSV into the shared towersData first and then walks the XML, calling ReadElement
 * recursively for each tower node, so ReadElement works only after that load. The castle and bonus
 * readers use neither the CSV nor each other. XML comment nodes are skipped wherever child nodes
 * are walked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Assets.Scripts.Common;
using UnityEngine;

public class PurchaseXMLReader
{
    /// <summary>
    /// Parsed tower stats table, replaced on every Read call and read by ReadElement while it fills
    /// each level's numbers.
    /// </summary>
    static CSVData towersData;
    public PurchaseXMLReader()
    {
    }
    /// <summary>
    /// Returns every tower upgrade level as a flat list, three entries per XML tower node. The
    /// descriptors inside it are also linked into a tree through previous and next.
    /// </summary>
    public static List<UpgradeDescriptor> Read()
    {
        List<UpgradeDescriptor> result = new List<UpgradeDescriptor>();
        // The CSV table is built with ";" and "\r\n" as its two separators, so the asset text must
        // use exactly those.
        towersData = new CSVData(";", "\r\n");
        TextAsset textAssets = Resources.Load("XML/towers_hierarchy") as TextAsset;
        StringReader reader = new StringReader(textAssets.text);
        string xmlTxt = reader.ReadToEnd();

        TextAsset towersDataAsset = Resources.Load("towers_csv") as TextAsset;
        StringReader towersDataReader = new StringReader(towersDataAsset.text);
        towersData.Read(towersDataReader.ReadToEnd());

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xmlTxt);
        // root[0] is the first "towers" element found; if the XML has none, the loop below throws.
        XmlNodeList root = xmlDoc.GetElementsByTagName("towers");

        foreach (XmlNode node in root[0].ChildNodes)
        {
            XmlComment comment = node as XmlComment;
            // Each top-level tower starts at generation 0 with no parent, and that is what later
            // marks its Level_1 as owned by default.
            if (comment == null) { ReadElement(result, node, null, 0); }
        }

        return result;
    }
    /// <summary>
    /// Each "Upgrade" element yields five chained levels. A castle upgrade can hang off Level_3 of
    /// an upgrade that appears earlier in the file.
    /// </summary>
    public static List<CastleDescriptor> ReadCastleUpgrades()
    {
        TextAsset textAssets = Resources.Load("XML/castle") as TextAsset;
        StringReader reader = new StringReader(textAssets.text);
        string xmlTxt = reader.ReadToEnd();
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xmlTxt);
        // GetElementsByTagName matches "Upgrade" elements at any depth, in document order.
        XmlNodeList root = xmlDoc.GetElementsByTagName("Upgrade");
        List<CastleDescriptor> result = new List<CastleDescriptor>();
        // The array is reused across elements, but every pass fills it with new objects, so
        // entries already added to result are not overwritten.
        var castleDescriptor = new CastleDescriptor[5];
        foreach (XmlNode node in root)
        {
            castleDescriptor[0] = new CastleDescriptor();
            castleDescriptor[1] = new CastleDescriptor();
            // Levels 2 to 5 point back to the level before them; Level_1's link is set only by
            // previous_type below.
            castleDescriptor[1].previous = castleDescriptor[0];
            castleDescriptor[2] = new CastleDescriptor();
            castleDescriptor[2].previous = castleDescriptor[1];
            castleDescriptor[3] = new CastleDescriptor();
            castleDescriptor[3].previous = castleDescriptor[2];
            castleDescriptor[4] = new CastleDescriptor();
            castleDescriptor[4].previous = castleDescriptor[3];
            foreach (XmlAttribute attr in node.Attributes)
            {

                switch (attr.Name)
                {
                    case "type":
                        // Enum.Parse throws on a name not defined in CastleUpgrades, which aborts
                        // the whole read.
                        castleDescriptor[0].type = (CastleUpgrades)Enum.Parse(typeof(CastleUpgrades), attr.Value);
                        castleDescriptor[1].type = castleDescriptor[0].type;
                        castleDescriptor[2].type = castleDescriptor[0].type;
                        castleDescriptor[3].type = castleDescriptor[0].type;
                        castleDescriptor[4].type = castleDescriptor[0].type;
                        break;

                    case "title":
                        castleDescriptor[0].name = attr.Value;
                        castleDescriptor[1].name = castleDescriptor[0].name;
                        castleDescriptor[2].name = castleDescriptor[0].name;
                        castleDescriptor[3].name = castleDescriptor[0].name;
                        castleDescriptor[4].name = castleDescriptor[0].name;
                        break;

                    case "previous_type":

                        CastleUpgrades previousType = (CastleUpgrades)Enum.Parse(typeof(CastleUpgrades), attr.Value);

                        if (previousType != CastleUpgrades.None)
                        {
                            // Looks only at entries already in result, so the referenced upgrade
                            // must come earlier in the XML; otherwise, or if it has no Level_3
                            // entry, previous becomes null.
                            castleDescriptor[0].previous = result.AsEnumerable().FirstOrDefault(a => (a.type == previousType && a.level == UpgradeLevels.Level_3));
                        }


                        else
                        {
                            castleDescriptor[0].previous = null;
                        }
                        break;

                    default:

                        // Unrecognised attribute names are logged and otherwise ignored.
                        Debug.Log(attr.Name);
                        break;
                }
            }
            // Levels are assigned after the attributes, so no attribute can override them.
            castleDescriptor[0].level = UpgradeLevels.Level_1;
            castleDescriptor[1].level = UpgradeLevels.Level_2;
            castleDescriptor[2].level = UpgradeLevels.Level_3;
            castleDescriptor[3].level = UpgradeLevels.Level_4;
            castleDescriptor[4].level = UpgradeLevels.Level_5;
            foreach (XmlNode nodeVal in node)
            {
                switch (nodeVal.Name)
                {
                    case "parameters":
                        // Each non-comment child of "parameters" fills the next level in order:
                        // the first child goes to Level_1, the second to Level_2, and so on.
                        int index = 0;
                        foreach (XmlNode nodeValue in nodeVal)
                        {
                            // Skipping comments here keeps them from using up a level slot.
                            if (nodeValue is XmlComment) continue;
                            foreach (XmlAttribute attr in nodeValue.Attributes)
                            {
                                switch (attr.Name)
                                {
                                    case "gold_price":
                                        castleDescriptor[index].goldPrice = Int32.Parse(attr.Value);
                                        break;
                                    case "price":
                                        castleDescriptor[index].starsPrice = Int32.Parse(attr.Value);
                                        break;
                                    case "value":
                                        castleDescriptor[index].value = Int32.Parse(attr.Value);
                                        break;
                                    case "description":
                                        castleDescriptor[index].description = attr.Value;
                                        break;
                                    default:
                                        Debug.Log(attr.Name);
                                        break;
                                }
                            }
                            index++;
                            // The index stops at 4, so extra children overwrite Level_5. With
                            // seven children, the fifth, sixth and seventh all write slot 4, and
                            // the last one wins for each attribute.
                            if (index > 4)
                                index = 4;
                        }

                        break;

                    default:

                        // Any child other than "parameters", including comment and text nodes, is
                        // logged by name and skipped.
                        Debug.Log(nodeVal.Name);
                        break;
                }
            }
            // Levels are appended in order 1 to 5, so each upgrade occupies five consecutive
            // entries.
            result.Add(castleDescriptor[0]);
            result.Add(castleDescriptor[1]);
            result.Add(castleDescriptor[2]);
            result.Add(castleDescriptor[3]);
            result.Add(castleDescriptor[4]);
        }


        return result;
    }
    /// <summary>
    /// Turns each "Bonus" element into one descriptor, mapping its attributes onto fields.
    /// </summary>
    public static List<BonusDescriptor> ReadBonuses()
    {
        TextAsset textAssets = Resources.Load("XML/bonuses") as TextAsset;
        StringReader reader = new StringReader(textAssets.text);
        string xmlTxt = reader.ReadToEnd();
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xmlTxt);
        XmlNodeList root = xmlDoc.GetElementsByTagName("Bonus");
        List<BonusDescriptor> result = new List<BonusDescriptor>();
        foreach (XmlNode node in root)
        {
            BonusDescriptor bd = new BonusDescriptor();
            foreach (XmlAttribute attr in node.Attributes)
            {

                // Unlike the castle reader, this switch has no default branch, so unknown
                // attributes are silently ignored.
                switch (attr.Name)
                {
                    case "type":
                        bd.type = (BonusTypes)Enum.Parse(typeof(BonusTypes), attr.Value);
                        break;
                    case "level":
                        // The "level" attribute sets minLevels, not a level of the bonus itself.
                        bd.minLevels = Int32.Parse(attr.Value);
                        break;
                    case "description":
                        bd.description = attr.Value;
                        break;
                    case "title":
                        bd.name = attr.Value;
                        break;
                    case "price":
                        bd.price = Int32.Parse(attr.Value);
                        break;
                    case "pack":
                        bd.count = Int32.Parse(attr.Value);
                        break;
                    // price_2 and pack_2 fill the additional price and count alongside price and
                    // pack.
                    case "price_2":
                        bd.additPrice = Int32.Parse(attr.Value);
                        break;
                    case "pack_2":
                        bd.additCount = Int32.Parse(attr.Value);
                        break;
                    case "unlock_price":
                        bd.unlockPrice = Int32.Parse(attr.Value);
                        break;
                    case "unlock_bonus":
                        bd.unlockBonus = Int32.Parse(attr.Value);
                        break;
                }
            }
            result.Add(bd);
        }
        return result;
    }

    /// <summary>
    /// Creates the three levels of one tower node, recurses into its child nodes as branches, then
    /// fills in attributes and CSV stats. It returns the Level_1 descriptor, which the caller links
    /// in as a branch or, at the top level, discards.
    /// </summary>
    static UpgradeDescriptor ReadElement(List<UpgradeDescriptor> list, XmlNode node, UpgradeDescriptor parent, int generation)
    {
        var descriptor = new UpgradeDescriptor[3];
        for (int i = 0; i < 3; i++)
        {
            descriptor[i] = new UpgradeDescriptor();
            descriptor[i].generation = generation;
        }

        // Chain: parent's Level_3 → Level_1 → Level_2 → Level_3; only Level_3 can hold several
        // next entries.
        descriptor[0].previous = parent;
        descriptor[0].next.Add(descriptor[1]);
        descriptor[1].previous = descriptor[0];
        descriptor[1].next.Add(descriptor[2]);
        descriptor[2].previous = descriptor[1];
        // The levels are added before the recursion, so the list is in pre-order: a node's three
        // levels come before all of its descendants.
        list.AddRange(descriptor);

        // Each child element becomes a separate branch on Level_3's next list, so Level_3 can
        // offer several upgrade paths; XML comments are skipped.
        for (int i = 0; i < node.ChildNodes.Count; i++)
        {
            XmlNode childNode = node.ChildNodes[i];
            if (childNode is XmlComment) continue;
            descriptor[2].next.Add(ReadElement(list, childNode, descriptor[2], generation + 1));
        }

        descriptor[0].upgradeLevel = UpgradeLevels.Level_1;
        descriptor[1].upgradeLevel = UpgradeLevels.Level_2;
        descriptor[2].upgradeLevel = UpgradeLevels.Level_3;
        for (int i = 0; i < 3; i++)
        {
            string id = string.Empty;
            // Attributes set on the XML node apply to all three levels unless the attribute lists
            // one value per level.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "type":
                        id = attribute.Value;
                        descriptor[0].type = (UpgradeTypes)Enum.Parse(typeof(UpgradeTypes), attribute.Value);
                        // towerType comes from the declaration order of UpgradeTypes. Types up to
                        // armypistol are Shooter, then up to fugasflame Flamethrower, then up to
                        // animalsniper Sniper, then up to antiaircraft Rocketman. A type past
                        // antiaircraft logs an error and keeps the default towerType.
                        if (descriptor[0].type <= UpgradeTypes.armypistol) descriptor[0].towerType = TowerTypes.Shooter;
                        else if (descriptor[0].type <= UpgradeTypes.fugasflame) descriptor[0].towerType = TowerTypes.Flamethrower;
                        else if (descriptor[0].type <= UpgradeTypes.animalsniper) descriptor[0].towerType = TowerTypes.Sniper;
                        else if (descriptor[0].type <= UpgradeTypes.antiaircraft) descriptor[0].towerType = TowerTypes.Rocketman;
                        else Debug.LogError("unknown tower type for this upgrade");
                        descriptor[1].type = descriptor[0].type;
                        descriptor[1].towerType = descriptor[0].towerType;
                        descriptor[2].type = descriptor[0].type;
                        descriptor[2].towerType = descriptor[0].towerType;
                        break;
                    case "unlock_level":
                        // Space-separated list; for example, "3 7" gives every level the array [3,
                        // 7].
                        var vals = attribute.Value.Split(' ');
                        if (vals.Length > 1)
                        {
                            descriptor[0].unlockLevels = new int[vals.Length];
                            descriptor[1].unlockLevels = new int[vals.Length];
                            descriptor[2].unlockLevels = new int[vals.Length];

                            for (int j = 0; j < vals.Length; j++)
                            {
                                descriptor[0].unlockLevels[j] = int.Parse(vals[j]);
                                descriptor[1].unlockLevels[j] = descriptor[0].unlockLevels[j];
                                descriptor[2].unlockLevels[j] = descriptor[0].unlockLevels[j];
                            }
                        }
                        else
                        {
                            // With a single value, no new array is made: it is written into the
                            // one-element array the field starts with.
                            descriptor[0].unlockLevels[0] = int.Parse(attribute.Value);
                            descriptor[1].unlockLevels[0] = descriptor[0].unlockLevels[0];
                            descriptor[2].unlockLevels[0] = descriptor[0].unlockLevels[0];
                        }
                        break;
                    case "defense":
                        // Expects three space-separated values, one per level in order. With fewer
                        // values, indexing throws.
                        var defenseVals = attribute.Value.Split(' ');
                        descriptor[0].defense = NumbersParser.ParseFloat(defenseVals[0]);
                        descriptor[1].defense = NumbersParser.ParseFloat(defenseVals[1]);
                        descriptor[2].defense = NumbersParser.ParseFloat(defenseVals[2]);
                        break;
                    case "defense_time":
                        var defenseTimeVals = attribute.Value.Split(' ');
                        descriptor[0].defenseTime = NumbersParser.ParseFloat(defenseTimeVals[0]);
                        descriptor[1].defenseTime = NumbersParser.ParseFloat(defenseTimeVals[1]);
                        descriptor[2].defenseTime = NumbersParser.ParseFloat(defenseTimeVals[2]);
                        break;
                    case "sprite_name":
                        descriptor[0].spriteName = attribute.Value;
                        descriptor[1].spriteName = attribute.Value;
                        descriptor[2].spriteName = attribute.Value;
                        break;
                    case "in_game_sprite_index":
                        descriptor[0].ingameSpriteIndex = attribute.Value;
                        descriptor[1].ingameSpriteIndex = attribute.Value;
                        descriptor[2].ingameSpriteIndex = attribute.Value;
                        break;
                    case "guns":
                        descriptor[0].gunsCount = int.Parse(attribute.Value);
                        descriptor[1].gunsCount = descriptor[0].gunsCount;
                        descriptor[2].gunsCount = descriptor[0].gunsCount;
                        break;
                    case "bullet_sprite_name":
                        // Removes every occurrence of "game/bullets/" and ".png", so
                        // "game/bullets/shell.png" becomes "shell".
                        descriptor[0].bulletSpriteName = attribute.Value.Replace("game/bullets/", string.Empty).Replace(".png", string.Empty);
                        descriptor[1].bulletSpriteName = descriptor[0].bulletSpriteName;
                        descriptor[2].bulletSpriteName = descriptor[0].bulletSpriteName;
                        break;
                }
            }

            for (int j = 0; j < 3; j++)
            {
                // Stats come from CSV rows keyed by the type name plus the level index. For
                // example, type "shotgun" reads rows "shotgun_0", "shotgun_1" and "shotgun_2" for
                // Level_1 to Level_3. If no type attribute was read, id stays empty and the keys
                // become "_0" and so on.
                Dictionary<string, string> record = towersData.FindRecord("id", id + "_" + j);
                descriptor[j].attackRadius = NumbersParser.ParseFloat(record["attack_radius"]);
                descriptor[j].attackSpeed = NumbersParser.ParseFloat(record["attack_speed"]);
                descriptor[j].experience = NumbersParser.ParseFloat(record["experience"]);
                descriptor[j].expCoefficient = NumbersParser.ParseFloat(record["exp_coeff"]);
                descriptor[j].health = NumbersParser.ParseFloat(record["health"]);
                // Space-separated values stored in enemy-type order; GetHitCoefficient indexes
                // this array by the enemy type's numeric value.
                var hitCoefs = record["hit_coefficient"].Split(' ');
                descriptor[j].hitCoefficients = new float[hitCoefs.Length];
                for (int index = 0; index < hitCoefs.Length; index++)
                {
                    descriptor[j].hitCoefficients[index] = NumbersParser.ParseFloat(hitCoefs[index]);
                }

                descriptor[j].gamePrice = int.Parse(record["price"]);
                descriptor[j].ShopPrice = int.Parse(record["price_shop"]);
                descriptor[j].GoldShopPrice = int.Parse(record["gold_price_shop"]);
                descriptor[j].slow = NumbersParser.ParseFloat(record["slow"]);
                descriptor[j].slow_probability = NumbersParser.ParseFloat(record["slow_probability"]);
                descriptor[j].slowTime = NumbersParser.ParseFloat(record["slow_time"]);
                // Parsed the same way as the hit coefficients and read by GetSlowFlag per enemy
                // type.
                var slowVals = record["slow_unit_id"].Split(' ');
                descriptor[j].slowflags = new float[slowVals.Length];
                for (int index = 0; index < slowVals.Length; index++)
                {
                    descriptor[j].slowflags[index] = NumbersParser.ParseFloat(slowVals[index]);
                }
                descriptor[j].name = record["title"];
                descriptor[j].description = record["description"];
                descriptor[j].rotationSpeed = NumbersParser.ParseFloat(record["rotation_speed"]);
                descriptor[j].bulletPower = NumbersParser.ParseFloat(record["bullet_power"]);
                descriptor[j].bulletSpeed = NumbersParser.ParseFloat(record["bullet_speed"]);
                descriptor[j].bulletRange = NumbersParser.ParseFloat(record["bullet_range"]);
                descriptor[j].bulletSplashRadius = NumbersParser.ParseFloat(record["bullet_splash"]);
                descriptor[j].criticalStrikeProbability = NumbersParser.ParseFloat(record["critical_strike_prob"]);
                descriptor[j].criticalStrikeMultiplier = NumbersParser.ParseFloat(record["critical_strike_mult"]);
                descriptor[j].killingProbability = NumbersParser.ParseFloat(record["killing_prob"]);
                descriptor[j].burnDamagePerSecond = NumbersParser.ParseFloat(record["burning_dps"]);
                descriptor[j].burningTime = NumbersParser.ParseFloat(record["burning_time"]);
                // bullet_angle is the only optional column; when it is absent, coneSize keeps its
                // previous value, which is 0 on a new descriptor.
                if (record.ContainsKey("bullet_angle"))
                    descriptor[j].coneSize = NumbersParser.ParseFloat(record["bullet_angle"]);
            }
        }
        // Only Level_1 is returned; the other two levels are reachable through next and through
        // the list.
        return descriptor[0];
    }
}
