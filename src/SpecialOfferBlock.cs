/*
 * Shows or hides the special-offer block from the profile's offer data and picks the bonus icon
 * that matches the offer type.
 */
using UnityEngine;

internal class SpecialOfferBlock : MonoBehaviour {
	public tk2dSprite bonusSprite;

	public string bonusSpriteName30 = "bonus_icon_1";
	public string bonusSpriteName50 = "bonus_icon_2";
	public string bonusSpriteName80 = "bonus_icon_3";
	public string bonusSpriteName100 = "bonus_icon_4";

	public bool Init() {
		SpecialOfferData data = ProfileService.instance.purchasesData.GetSpecialOfferData();
		// A null offer means none is active, so the block is hidden and Init reports false.
		if (data == null) {
			gameObject.SetActive(false);
			return false;
		}

		gameObject.SetActive(true);
		
		switch (data.bonusType) {
			case SpecialOfferTypes.Bonus30:
			bonusSprite.SetSprite(bonusSpriteName30);
			break;
			
			case SpecialOfferTypes.Bonus50:
			bonusSprite.SetSprite(bonusSpriteName50);
			break;
			
			case SpecialOfferTypes.Bonus80:
			bonusSprite.SetSprite(bonusSpriteName80);
			break;
			
			case SpecialOfferTypes.Bonus100:
			bonusSprite.SetSprite(bonusSpriteName100);
			break;
		}
		
		return true;
	}
}
