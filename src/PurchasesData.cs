/*
 * Holds what the player owns in the shop: bonus supplies with counts, levelled upgrades and castle
 * upgrades. Each upgrade and castle upgrade is stored as one item per type and level, with a
 * bought flag. Lookups filter one type and order by upgradeLevel. The "next" methods return the
 * first unbought level, or the top level when every level is bought. The Buy methods only set
 * flags or add counts, and the Serialize methods flatten the state into string-keyed dictionaries.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
[DataContract]
public class PurchasesData {
    [DataMember] public List<BonusItem> bonuses = null;
    [DataMember] public List<PurchaseItem> items = null;
    [DataMember] public List<CastleItem> castleUps = null;

    /// <summary>
    /// Fills the three lists from GameService.instance.shopDescriptorCollection, so that service
    /// must be available before construction.
    /// </summary>
    public PurchasesData()
    {
        if (bonuses == null)
            bonuses = GameService.instance.shopDescriptorCollection.InitBonuses();
        if (items == null)
            items = GameService.instance.shopDescriptorCollection.InitUpgrades();
        if (castleUps == null)
            castleUps = GameService.instance.shopDescriptorCollection.InitCastleUps();
    }

    /// <summary>
    /// Will return the serialized supply tag dictionary
    /// </summary>
    /// <returns>serialized supply dictionary</returns>
    public Dictionary<string, object> SerializeSupplies()
    {
        var serializedSupplyContainer = new Dictionary<string, object>();
        foreach (BonusItem bonus in bonuses)
        {
            // Each bonus becomes a nested dictionary of its raw fields; if two bonuses share a
            // type, the later one overwrites the earlier one.
            serializedSupplyContainer[bonus.bonusType.ToString()] = new Dictionary<string, object>
            {
                {"count", bonus._count}, 
                {"useCount", bonus.useCount}, 
                {"level", bonus._level}, 
                {"bought", bonus.bought}
            };
        }
        return serializedSupplyContainer;
    }

    /// <summary>
    /// Will return the serialized upgrades tag dictionary
    /// </summary>
    /// <returns>serialized upgrades dictionary</returns>
    public Dictionary<string, object> SerializeUpgrades()
    {
        var serializedUpgradesContainer = new Dictionary<string, object>();
        foreach (PurchaseItem item in items)
        {
            string key = item.type.ToString();
            // Only bought items count, and a type that is already recorded is skipped, so each
            // type is scanned once.
            if (!item.bought || serializedUpgradesContainer.ContainsKey(key))
                continue;
            var maxLevel = item.upgradeLevel;
            foreach (PurchaseItem purchaseItem in items)
            {
                // Finds the highest bought level of this type. With levels 1 and 2 bought and 3
                // not bought, the value is level 2's enum name.
                if (!purchaseItem.bought || purchaseItem.type != item.type || purchaseItem.upgradeLevel <= maxLevel)
                    continue;
                maxLevel = purchaseItem.upgradeLevel;
            }
            
            serializedUpgradesContainer[key] = maxLevel.ToString();
        }
        return serializedUpgradesContainer;
    }

    /// <summary>
    /// Will return the serialized castle tag dictionary
    /// </summary>
    /// <returns>serialized castle dictionary</returns>
    public Dictionary<string, object> SerializeCastleItems()
    {
        var serializedCastleContainer = new Dictionary<string, object>();
        foreach (CastleItem item in castleUps)
        {
            if (!item.bought)
                continue;
            // Later bought items of the same type overwrite earlier ones, so the stored level is
            // the last bought in list order.
            serializedCastleContainer[item.type.ToString()] = item.upgradeLevel.ToString();
        }
        return serializedCastleContainer;
    }

    public PurchaseItem GetPurchaseItem(UpgradeTypes type, UpgradeLevels level)
    {
        // Returns null when no item matches that type and level.
        var item = items.AsEnumerable().FirstOrDefault(a => a.type == type && a.upgradeLevel == level);
        return item;
    }

    public CastleItem GetCastleItem(CastleUpgrades type, UpgradeLevels level)
    {
        var item = castleUps.AsEnumerable().FirstOrDefault(a => a.type == type && a.upgradeLevel == level);
        return item;
    }

    public List<PurchaseItem> GetPurchaseItems()
    {
        return items;
    }

    public UpgradeDescriptor GetNextUpgradeDescriptor(UpgradeTypes type)
    {
        var sorted = items.AsEnumerable().Where(a => a.type == type).OrderBy(b => b.upgradeLevel);
        foreach (PurchaseItem item in sorted)
            if (!item.bought)
                return item.GetDescriptor();
        // Every level is bought, so this returns the highest one. Last throws if the type has no
        // items at all.
        var lastItem = sorted.Last().GetDescriptor();
        // Cuts the description at the first literal "/n/n" sequence, keeping only the text before
        // it.
        if(lastItem.description.Contains("/n/n"))
            lastItem.description = lastItem.description.Substring(0, lastItem.description.IndexOf("/n/n"));
        return lastItem;
    }

    public PurchaseItem GetNextPurchaseItem(UpgradeTypes type)
    {
        var sorted = items.AsEnumerable().Where(a => a.type == type).OrderBy(b => b.upgradeLevel);
        foreach (PurchaseItem item in sorted)
            if (!item.bought)
                return item;
        // Returns the highest level when all are bought, and Last throws when none exist for the
        // type.
        return sorted.Last();
    }

    public CastleDescriptor GetNextCastleDescriptor(CastleUpgrades type)
    {
        var sorted = castleUps.AsEnumerable().Where(a => a.type == type).OrderBy(b => b.upgradeLevel);
        foreach (CastleItem item in sorted)
            if (!item.bought)
                return item.GetDescriptor();
        return sorted.Last().GetDescriptor();
    }

    public CastleItem GetNextCastleItem(CastleUpgrades type)
    {
        var sorted = castleUps.AsEnumerable().Where(a => a.type == type).OrderBy(b => b.upgradeLevel);
        foreach (CastleItem item in sorted)
            if (!item.bought)
                return item;
        return sorted.Last();
    }

    /// <summary>
    /// Walks the levels in ascending order and stops at the first unbought one. With levels 1 and 2
    /// bought and 3 not, it returns level 2's descriptor. If the lowest level is unbought or the
    /// type has no items, it returns null.
    /// </summary>
    public CastleDescriptor GetBoughtCastleDescriptor(CastleUpgrades type)
    {
        CastleDescriptor descriptor = null;
        var sorted = castleUps.AsEnumerable().Where(a => a.type == type).OrderBy(b => b.upgradeLevel);
        foreach (CastleItem item in sorted)
        {
            if (!item.bought)
                return descriptor;
            descriptor = item.GetDescriptor();
        }
        return descriptor;
    }

    /// <summary>
    /// Will return the saved supply, if not saved will return null
    /// </summary>
    /// <param name="type">Type of the supply</param>
    /// <returns></returns>
    public BonusItem GetBonusItem(BonusTypes type)
    {
        return bonuses.AsEnumerable().FirstOrDefault(a => a.bonusType == type);
    }

    public void UseSupply(BonusTypes type)
    {
        var bonus = bonuses.AsEnumerable().FirstOrDefault(a => a.bonusType == type);
        // A missing bonus or an empty stock makes this a no-op, so neither useCount nor the event
        // changes.
        if (bonus == null || bonus.count <= 0)
            return;
        // Goes through the count setter, which clamps at zero and fires BonusItemCountChanged.
        bonus.count--;
        bonus.useCount++;
        CommonEvents.SupplyUsed(type);
    }

    public bool BuyUpgrade(UpgradeDescriptor descriptor)
    {
        var item = items.AsEnumerable().FirstOrDefault(a => a.type == descriptor.type && a.upgradeLevel == descriptor.upgradeLevel);
        if (item != null)
        {
            item.bought = true;            
            return true;
        }

        return false;
    }

    public bool BuyCastleUpgrade(CastleDescriptor descriptor)
    {
        var item = castleUps.AsEnumerable().FirstOrDefault(a => a.type == descriptor.type && a.upgradeLevel == descriptor.level);
        if (item != null)
        {
            item.bought = true;
            return true;
        }

        return false;
    }

    public bool BuyBonus(BonusDescriptor descriptor, bool addit, bool unlock)
    {
        var item = bonuses.AsEnumerable().FirstOrDefault(a => a.bonusType == descriptor.type);
        if (item != null)
        {
            item.bought = true;
            // addit takes precedence over unlock, and with neither set the descriptor's base count
            // is added; the bought flag is set even if it already was.
            if (addit)
                item.count += descriptor.additCount;
            else if (unlock)
                item.count += descriptor.unlockBonus;
            else
                item.count += descriptor.count;
            return true;
        }

        return false;
    }

    public bool UpgradeBonus(BonusDescriptor descriptor)
    {
        var item = bonuses.AsEnumerable().FirstOrDefault(a => a.bonusType == descriptor.type);
        if (item != null)
        {
            // Raises the level with no upper bound and fires no event.
            item._level++;
            Debug.Log ("Level of bonus " + descriptor.type+ "equals" + item._level);
            return true;
        }

        return false;
    }
}

/// <summary>
/// One supply entry per bonus type; _count starts at 1 and useCount records how many times the
/// bonus was used.
/// </summary>
[Serializable]
[DataContract]
public class BonusItem
{
    [DataMember] public BonusTypes bonusType;
    [DataMember] public int _level = 0;
    [DataMember] public bool bought = false;
    [DataMember] public int useCount = 0;
    [DataMember] public int _count = 1;

    public BonusItem()
    {
    }

    public int count { 
        get { return _count; }
        // Negative assignments store 0, and the event fires on every assignment, even when the
        // value is unchanged.
        set { _count = Math.Max(0, value); EventDispatcher.instance.FireEvent(EventTypes.BonusItemCountChanged); }
    }

    public BonusDescriptor GetDescriptor()
    {
        return GameService.instance.shopDescriptorCollection.GetBonusDescriptor(bonusType);
    }
}

/// <summary>
/// One upgrade at one level; the shop's descriptor is looked up from the type and level.
/// </summary>
[Serializable]
[DataContract]
public class PurchaseItem
{
    [DataMember] public UpgradeTypes type;
    [DataMember] public UpgradeLevels upgradeLevel;
    [DataMember] public bool bought;

    public PurchaseItem()
    {
    }

    public UpgradeDescriptor GetDescriptor()
    {
        return GameService.instance.shopDescriptorCollection.GetUpgradeDescriptor(type, upgradeLevel);
    }
}

/// <summary>
/// One castle upgrade at one level, resolved to its descriptor the same way as PurchaseItem.
/// </summary>
[Serializable]
[DataContract]
public class CastleItem
{
    [DataMember] public CastleUpgrades type;
    [DataMember] public UpgradeLevels upgradeLevel;
    [DataMember] public bool bought;

    public CastleItem()
    {
    }

    public CastleDescriptor GetDescriptor()
    {
        return GameService.instance.shopDescriptorCollection.GetCastleDescriptor(type, upgradeLevel);
    }
}
