/*
 * Shows an enemy type's icon and count on a card, with one of two background sprites chosen by
 * SetBack.
 */
using UnityEngine;

public class EnemyCard : MonoBehaviour
{
	public tk2dSprite enemyPicture;
	public tk2dSprite background;
	public string backName_0 = "enemyCardBack_0";
	public string backName_1 = "enemyCardBack_1";
	public tk2dTextMesh enemyNumber;

	public void Init(EnemyType _type, int _count)
	{
		EnemyUnitDescriptor descriptor = GameService.instance.enemyUnitDescriptorCollection.GetDescriptor(_type);

		enemyPicture.SetSprite(descriptor.iconName);
		// All three button states use the icon so pressing the card keeps the same picture.
		enemyPicture.GetComponent<tk2dButton>().buttonDownSprite = descriptor.iconName;
		enemyPicture.GetComponent<tk2dButton>().buttonPressedSprite = descriptor.iconName;
		enemyPicture.GetComponent<tk2dButton>().buttonUpSprite = descriptor.iconName;  
		enemyNumber.text = _count.ToString();
	}

	public void SetBack(bool _flag)
	{
		// True selects backName_0 and false selects backName_1.
		if(_flag)
		{
			background.SetSprite(backName_0);
		}
		else
		{
			background.SetSprite(backName_1);
		}
	}
}
