/*
 * Holds one upgrade slot in the tower menu: Init shows it with the upgrade's icon, price label and
 * a background colour picked by upgrade level, and Hide deactivates it.
 */
using UnityEngine;


class TowerMenuUpdateButton : BaseBehaviour
{
    public UpgradeDescriptor descriptor;
    public tk2dSprite sprite;
    public tk2dSprite backColorSprite;
    public tk2dTextMesh label;
    public string[] backName = new string[4] { "ShopIcon_Turquoise", "ShopIcon_Green", "ShopIcon_Yellow", "ShopIcon_Purple" };

	public void Init(UpgradeDescriptor _descr, string spriteName, string labelText)
	{
		gameObject.SetActive(true);
		descriptor = _descr;
		sprite.SetSprite(spriteName);
        label.text = labelText;
		// upgradeLevel's integer value indexes backName, so only values 0 to 3 have a background
		// name.
		backColorSprite.SetSprite(backName[(int)_descr.upgradeLevel]);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
}
