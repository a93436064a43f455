/*
 * Shows the daily gift window and credits its rewards. Init reads the reward array from the
 * profile, where indices 0 to 3 map to repair, resurrection, freeze and meteor. Each positive
 * amount is added to the matching bonus item count and its widget is revealed. With nothing to
 * show, the window closes; otherwise the visible widgets are spread evenly in a row centred on x =
 * 0.
 */
using System.Collections.Generic;

using UnityEngine;

class DailyPresents : MainWindowScript
{
    public tk2dTextMesh repairText;
    public tk2dTextMesh resurectText;
    public tk2dTextMesh meteorText;
    public tk2dTextMesh freezeText;
    public GameObject repairGO;
    public GameObject resurectGO;
    public GameObject freezeGO;
    public GameObject meteorGO;

    public float distance;

    public void Init()
    {
        var profileService = ProfileService.instance;
        if ( profileService == null )
        {
            // Without a profile service, nothing is credited and the window is left as it is.
            return;
        }

        // Shorter arrays are accepted, because each slot is read only if the array reaches it.
        var gifts = ProfileService.instance.dailyGifts.GetReward();

        var activeItemsList = new List<GameObject>();

        if (gifts.Length > 0 && gifts[0] > 0)
        {
            repairText.text = gifts[0].ToString();
            ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Repair).count += gifts[0];

            repairGO.SetActive(true);

            activeItemsList.Add(repairGO);
        }
        
        if (gifts.Length > 1 && gifts[1] > 0)
        {
            resurectText.text = gifts[1].ToString();
            ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Ressurection).count += gifts[1];

            resurectGO.SetActive(true);

            activeItemsList.Add(resurectGO);
        }

        if (gifts.Length > 2 && gifts[2] > 0)
        {
            freezeText.text = gifts[2].ToString();
            ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Freeze).count += gifts[2];

            freezeGO.SetActive(true);

            activeItemsList.Add(freezeGO);
        }

        if (gifts.Length > 3 && gifts[3] > 0)
        {
            meteorText.text = gifts[3].ToString();
            ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Meteor).count += gifts[3];

            meteorGO.SetActive(true);

            activeItemsList.Add(meteorGO);
        }

        if (activeItemsList.Count == 0)
        {
            windowController.Close();
            return;
        }

        var counter = 0;
        foreach (var item in activeItemsList)
        {
            // Centred spacing: with three items and a distance of 100, the x positions are -100, 0
            // and 100; with two items, they are -50 and 50.
            item.transform.localPosition = new Vector3((counter - (activeItemsList.Count - 1) / 2.0f) * distance, 0, 0);
            ++counter;
        }
    }
}
