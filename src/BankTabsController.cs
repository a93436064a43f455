/*
 * Keeps exactly one tab of the list visible: Init shows the chosen tab and hides the rest, and
 * TabClicked swaps which tab is shown and reports the switch.
 */
using UnityEngine;
using Common.Statistic;
using System.Collections.Generic;

class BankTabsController : MonoBehaviour
{
	public List<BankTab> tabs = new List<BankTab>();
	private int currentTabIndex = 0;
	public void Init(int tabNum = 0)
	{
		if (tabs.Count > 0)
		{
			// An index past the end falls back to the first tab.
			if (tabNum >= tabs.Count)
				tabNum = 0;

			currentTabIndex = tabNum;
			for (int t = 0; t < tabs.Count; ++t)
			{
				tabs[t].Init();
				if (t == tabNum)
					tabs[t].Show();
				else
					tabs[t].Hide();
			}
		}
	}

	public void TabClicked(BankTab clickedTab)
	{
		int tabIndex = tabs.IndexOf(clickedTab);
		// Clicking the tab that is already open changes nothing and sends no report.
		if (currentTabIndex != tabIndex)
		{
			tabs[currentTabIndex].Hide();
			clickedTab.Show();
			currentTabIndex = tabIndex;
		    ReportSystem.Instance.ReportEvent("BankButtonTapped", new Dictionary<string, object> { { "button", "tab_" + clickedTab.name } });
		}
	}
}
