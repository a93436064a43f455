/*
 * Holds the shop catalogue lists, loaded once in the constructor through the XML readers. It turns
 * them into fresh per-player state items or answers lookups by type and level. Lookups return the
 * first matching descriptor or null, so an entry appended later with Add is never returned when
 * one with the same key was loaded first.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

class ShopDescriptionCollection
{
	List<UpgradeDescriptor> upgradeDescriptors = new List<UpgradeDescriptor>();
	List<BonusDescriptor> bonusDescriptors = new List<BonusDescriptor>();
	List<BaseMagicDescriptor> magicDescriptors = new List<BaseMagicDescriptor>();
    List<CastleDescriptor> castleDescriptors = new List<CastleDescriptor>();

    public ShopDescriptionCollection()
    {
        upgradeDescriptors = PurchaseXMLReader.Read();
        bonusDescriptors = PurchaseXMLReader.ReadBonuses();
        magicDescriptors = MagicXMLReader.ReadBonuses();
        castleDescriptors = PurchaseXMLReader.ReadCastleUpgrades();
    }

    public void Add(BonusDescriptor descriptor)
	{
		bonusDescriptors.Add(descriptor);
	}

	public void Add(UpgradeDescriptor descriptor)
	{
		upgradeDescriptors.Add(descriptor);
	}

	public List<BonusItem> InitBonuses()
	{
		var result = new List<BonusItem>();

		foreach (var descriptor in bonusDescriptors)
		{
			BonusItem bonus = new BonusItem();
			// Repair starts out owned; every other bonus starts unbought.
			bonus.bought = descriptor.type == BonusTypes.Repair;
			bonus.bonusType = descriptor.type;
			switch (descriptor.type)
			{
				// Starting counts are 4, 3, 2 and 2 for these types; any other bonus type keeps
				// the default count.
				case BonusTypes.Repair: bonus._count = 4; break;
				case BonusTypes.Ressurection: bonus._count = 3; break;
				case BonusTypes.Freeze: bonus._count = 2; break;
				case BonusTypes.Meteor: bonus._count = 2; break;
			}
			result.Add(bonus);
		}

		return result;
	}

	public List<PurchaseItem> InitUpgrades()
	{
		var result = new List<PurchaseItem>();

		foreach (var descriptor in upgradeDescriptors)
		{
			var item = new PurchaseItem();
			item.type = descriptor.type;
			item.upgradeLevel = descriptor.upgradeLevel;
			// Only Level_1 of each top-level tower (generation 0) starts owned; all later levels
			// and branches must be bought.
			if (descriptor.generation == 0 && descriptor.upgradeLevel == UpgradeLevels.Level_1) item.bought = true;
			result.Add(item);
		}

		return result;
	}

    public List<CastleItem> InitCastleUps()
    {
        var result = new List<CastleItem>();
        foreach (var descriptor in castleDescriptors)
        {
            var item = new CastleItem();
            item.type = descriptor.type;
            item.upgradeLevel = descriptor.level;
            result.Add(item);
        }
        return result;
    }

    public UpgradeDescriptor GetUpgradeDescriptor(UpgradeTypes type, UpgradeLevels level)
	{
		// The upgrade list holds the whole tree flattened, so type plus level identifies one entry
		// as long as each type appears at only one node.
		return upgradeDescriptors.AsEnumerable().FirstOrDefault(a => (a.type == type && a.upgradeLevel == level));
	}
    public CastleDescriptor GetCastleDescriptor(CastleUpgrades type, UpgradeLevels level)
    {
        return castleDescriptors.AsEnumerable().FirstOrDefault(a => (a.type == type && a.level == level));
    }

	public BonusDescriptor GetBonusDescriptor(BonusTypes type)
	{
		return bonusDescriptors.AsEnumerable().FirstOrDefault(a => a.type == type);
	}

	public BaseMagicDescriptor GetMagicDescriptor(BonusTypes type)
	{
		return magicDescriptors.AsEnumerable().FirstOrDefault(a => a.type == type);
	}
}
