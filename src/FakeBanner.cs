/*
 * Shows an in-house banner window that opens a configured link when clicked. On enable, it
 * activates the largest banner whose bordered size fits the screen resolution, falls back to the
 * first entry, and hides the rest. CanShow requires BuildVersions to report iOS, and either a free
 * build or a player with no purchases and fewer than 10 completed levels. It also requires fewer
 * than two prior showings unless the device is offline. TryShow opens the window and increments
 * the showing count kept in PlayerPrefs.
 */
using Common;
using System;
using UnityEngine;

[Serializable]
public class FakeBannerInfo
{
    [SerializeField]
    public GameObject Banner;

    public Vector2 BorderSizeMultiplier = new Vector2(1.1f, 1.1f);

    [SerializeField]
    public Vector2 Size;

    public float Area
    {
        get
        {
            return Size.x * Size.y;
        }
    }

    public bool FitInScreen
    {
        get
        {
            // With the default 1.1 multiplier, a banner 600 pixels wide needs a screen wider than
            // 660 pixels.
            return (Size.x * BorderSizeMultiplier.x < Screen.currentResolution.width) && (Size.y * BorderSizeMultiplier.y < Screen.currentResolution.height);
        }
    }
}

public class FakeBanner : MonoBehaviour
{
    public FakeBannerInfo[] Banners;

    private WindowPanelController _wpc;

    void Awake()
    {
        _wpc = GetComponent<WindowPanelController>();
    }

    void OnEnable()
    {
        // Banners[0] is kept when no fitting banner is larger, even if it does not fit itself.
        var someBanner = Banners[0];
        foreach (var b in Banners)
        {
            if (b.FitInScreen && b.Area > someBanner.Area)
                someBanner = b;
        }

        foreach (var b in Banners)
        {
            b.Banner.SetActive(b == someBanner);
        }
    }

    void BannerClicked()
    {
        _wpc.Close();
        Application.OpenURL(BuildVersions.Instance.GetSetting("fakeBannerUrl"));
    }

    public static int ShownCount
    {
        get
        {
            return PlayerPrefs.GetInt("FakeBannerShownCount", 0);
        }
        set
        {
            PlayerPrefs.SetInt("FakeBannerShownCount", value);
            PlayerPrefs.Save();
        }
    }

    public static bool CanShow
    {
        get 
        {
            var enabledinbuild = BuildVersions.Instance.IsIos;
            var profileService = ProfileService.instance;
            var adEnabled = (Application.internetReachability == NetworkReachability.NotReachable) || (ShownCount < 2);
            var newUser = BuildVersions.Instance.IsFree || profileService.StatData.Purchases.Count == 0 && profileService.commonData.completedLevels < 10;

            return enabledinbuild && newUser && adEnabled;
        }
    }

    public static bool TryShow()
    {
        if (CanShow)
        {
            WindowManager.instance.OpenWindow(WindowTypes.FakeBanner);
            ShownCount++;
            return true;
        }
        return false;
    }
}
