/*
 * Drives a tabbed shop. Init sets up every tab's elements, leaves the first tab shown and closes
 * the rest. After that, tab clicks swap the shown tab, and element clicks fill the shared
 * shopElementInfo panel from a descriptor. ShowBonus and ShowUpgrade jump to one item by switching
 * tab and selecting its element. The pointer follows the current tab, and upgrade and castle
 * clicks move it onto the chosen element.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

internal class ShopTabsController : BaseBehaviour
{
	public List<ShopTab> tabs= new List<ShopTab>();
	public Vector3 pointerOffset= new Vector3(0,0,0);
	public float showHideTime;
	public Transform pointer;
	
	int currentTabIndex;
	
	public ShopElementInfo shopElementInfo;
	
	public void Init()
	{		
		if(tabs.Count>0)
		{
			pointer.position=tabs[0].icon.transform.position + pointerOffset;
			// currentTabIndex is already 0, so this call changes nothing on the first Init; hence
			// the pointer is placed directly on the line above.
			TabClicked(tabs[0]);
			tabs[0].icon.Click();
			// start tab must init immediatly
			foreach(var element in tabs[0].elements)
				element.Init();
			for(int i=1;i<tabs.Count;i++)
			{
				foreach(var element in tabs[i].elements)
					element.Init();
				tabs[i].Close();
			}
		}
	}
	
	/// <summary>
	/// Показывает шоп на странице Бонусов и выбирает элемент с заданным бонусом
	/// </summary>
	public void ShowBonus(BonusTypes bonusType)
	{
		TabClicked(tabs[0]);		// Бонусы
		
		// Every element of the first tab must be a ShopBonusElement and one must match bonusType,
		// or this throws.
		var clickedElement = tabs[0].elements.AsEnumerable().First(a => (a as ShopBonusElement).bonusType == bonusType);
		BonusElementClicked(clickedElement as ShopBonusElement);
		clickedElement.Click();
	}
	
	public void ShowUpgrade(UpgradeTypes upgradeType)
	{
		ShopTab tab=null;

		// Tabs are chosen by ranges of UpgradeTypes values, so the enum's declaration order
		// matters: values from GoldPerBattle up go to the fourth tab, from BadBonusSpawnRate up to
		// the third, up to CurrentlyNotImplemented_2 to the first, and the rest to the second.
		if(upgradeType>=UpgradeTypes.GoldPerBattle)
			tab=tabs[3];
		else if(upgradeType>=UpgradeTypes.BadBonusSpawnRate)
			tab=tabs[2];
		else if(upgradeType<=UpgradeTypes.CurrentlyNotImplemented_2)
			tab=tabs[0]; //Бонусы
		else
			tab=tabs[1];
		TabClicked(tab);
		
		Debug.Log(upgradeType.ToString());
		var clickedElement = tab.elements.AsEnumerable().First(a => (a as ShopUpgradeElement).upgradeType == upgradeType);
		UpgradeElementClicked(clickedElement as ShopUpgradeElement);
		clickedElement.Click();
	}
	
	public void TabClicked(ShopTab clickedTab)
	{
		// clickedTab must be in tabs; clicking the tab already shown does nothing.
		var tabIndex=tabs.IndexOf(clickedTab);
		if(currentTabIndex!=tabIndex)
		{
			tabs[currentTabIndex].Hide();
			clickedTab.Show();
			currentTabIndex=tabIndex;
			pointer.position=clickedTab.icon.transform.position + pointerOffset;
		}
	}
	
	public void BonusElementClicked(ShopBonusElement clickedElement)
	{
		var bonusDescriptor=GameService.instance.shopDescriptorCollection.GetBonusDescriptor(clickedElement.bonusType);
		if(bonusDescriptor!=null)
		{
			shopElementInfo.Init(bonusDescriptor, clickedElement);
		}
	}
	
	public void UpgradeElementClicked(ShopUpgradeElement clickedElement)
	{
		pointer.position=clickedElement.icon.transform.position + pointerOffset;
		var nextUpgradeDescriptor=ProfileService.instance.purchasesData.GetNextUpgradeDescriptor(clickedElement.upgradeType);
		if(nextUpgradeDescriptor!=null)
		{
			shopElementInfo.Init(nextUpgradeDescriptor, clickedElement);
		}
	}
	
	public void CastleElementClicked(ShopCastleElement clickedElement)
	{
		pointer.position=clickedElement.icon.transform.position + pointerOffset;
		var nextCastleDescriptor=ProfileService.instance.purchasesData.GetNextCastleDescriptor(clickedElement.upgradeType);
		if(nextCastleDescriptor!=null)
		{
			shopElementInfo.Init(nextCastleDescriptor, clickedElement);
		}
	}
}
