/*
 * Displays one achievement as a row and lets the player claim its reward. Init copies the icon,
 * title and description, greys the icon until the achievement is completed, and puts the reward
 * amount in whichever of the stars or coins labels matches the reward type, showing 0 in the
 * other. ActivateButton reads Achievement, which Init sets, and shows the get button only for
 * completed, unclaimed achievements. GetReward claims the reward, hides the button and reward
 * items, and plays a sound.
 */
using UnityEngine;

public class AchievementWindowItem : MonoBehaviour
{
    public tk2dSprite sprite;
    public tk2dTextMesh title;
    public tk2dTextMesh description;
    public tk2dButton getButton;
    public tk2dTextMesh stars;
    public tk2dTextMesh coins;
    public GameObject RewardItems;

    public MyAchievement Achievement { get; private set; }
    
    public void Awake () {
    }

    public void Init(MyAchievement achievement)
    {
        Achievement = achievement;
        bool completed = achievement.Completed;

        tk2dSprite achievementSprite = achievement.GetComponentInChildren<tk2dSprite>();
        sprite.SetSprite(achievementSprite.Collection, achievementSprite.spriteId);
        Utils.SetGrayscale(sprite.renderer, !completed, true, "tk2d/BlendVertexColor");
        title.text = achievement.Title;
        description.text = achievement.Description;
        if (stars != null)
            stars.text = achievement.TypeOfReward == MyAchievement.RewardType.Stars
                ? achievement.RewardAmount.ToString()
                : "0";
        if (coins != null)
            coins.text = achievement.TypeOfReward == MyAchievement.RewardType.Coins
                ? achievement.RewardAmount.ToString()
                : "0";
        // Reward items stay visible only while the reward is unclaimed.
        if (RewardItems != null)
            RewardItems.SetActive(!achievement.RewardGotten);
    }

    public void ActivateButton(Camera cam)
    {
        getButton.viewCamera = cam;
        getButton.gameObject.SetActive(Achievement.Completed && !Achievement.RewardGotten);
    }

    public void GetReward()
    {
        Achievement.GetReward();
        getButton.gameObject.SetActive(false);
        if (RewardItems != null)
            RewardItems.SetActive(false);
		GameService.instance.soundManager.PlaySound ("next_mission_final_effect");
    }
}
