/*
 * Offers a pack of one bonus type. Init finds the fixed pack for the type and the shop descriptor,
 * then fills the sprite, count, localized name and description with their shadow copies, and the
 * savings label. BuyButtonClick grants the pack's items plus a fixed star reward, using the type
 * stored by Init, so Init must run first.
 */
using UnityEngine;
using Parse;
using System.Linq;

class BonusWindow : MainWindowScript
{
	private BonusTypes bonusType;
    public tk2dSprite bonusSprite;
    public tk2dTextMesh bonusCount;
    public tk2dTextMesh bonusName;
    public tk2dTextMesh bonusDescription;
	public tk2dTextMesh bonusNameShadow;
    public tk2dTextMesh bonusDescriptionShadow;
    public tk2dTextMesh saveMoneyLabel;
	/// <summary>
	/// One pack per bonus type: sprite name, number of items granted, and the savings amount shown
	/// in dollars.
	/// </summary>
	private static BonusPack[] packs = {
		new BonusPack(BonusTypes.Repair, "infobar_23", 3, 1.39f),
		new BonusPack(BonusTypes.Ressurection, "infobar_24", 3, 1.39f),
		new BonusPack(BonusTypes.Freeze, "infobar_26", 2, 1.39f),
		new BonusPack(BonusTypes.Meteor, "infobar_25", 5, 2.97f)
	};
    private int starsBonus = 500;

	public void Init(BonusTypes _bonusType)
	{
		bonusType = _bonusType;
		BonusDescriptor descriptor = GameService.instance.shopDescriptorCollection.GetBonusDescriptor(bonusType);
		// First throws if the type has no entry in packs, so only these four types can be shown.
		BonusPack pack = packs.AsEnumerable().First(a => a.type == bonusType);

		bonusSprite.SetSprite(pack.spriteName);
		bonusCount.text = pack.count.ToString();
		bonusName.text = LanguageDispatcher.instance.GetString(descriptor.name);
		bonusNameShadow.text = LanguageDispatcher.instance.GetString(descriptor.name);
		bonusDescription.text = LanguageDispatcher.instance.GetString(descriptor.description);
		bonusDescriptionShadow.text = LanguageDispatcher.instance.GetString(descriptor.description);
		// The float is formatted with no format string, so the decimal separator follows the
		// current culture.
		saveMoneyLabel.text = "$" + pack.saveMoney.ToString();

		GameService.instance.soundManager.PlaySound("show_bonus_dialog");
	    GameService.instance.soundManager.PlaySound("zvezda_fall");
	}

	public void BuyButtonClick()
	{
        // Every purchase adds 500 stars, whatever the bonus type.
        ProfileService.instance.commonData.stars += starsBonus; 

		BonusPack pack = packs.AsEnumerable().First(a => a.type == bonusType);
		// For example, buying the Freeze pack adds 2 to the stored Freeze count.
		ProfileService.instance.purchasesData.GetBonusItem(bonusType).count += pack.count;
	}
}

class BonusPack
{
	public BonusTypes type;
	public int count;
	public float saveMoney;
	public string spriteName;

	public BonusPack(BonusTypes _type, string _spriteName, int _count, float _saveMoney)
	{
		type = _type;
		spriteName = _spriteName;
		count = _count;
		saveMoney = _saveMoney;
	}
}
