using UnityEngine;

namespace ChartboostSDK {
    // CBImpressionError is passed by Chartboost in the cb_didFailToLoadRewardedVideo:(CBImpressionError) error delegate
    // method to indicate the error result of the loading procedure for an impression.
    public enum CBImpressionError
    {
        //!< An internal error occurred and an ad failed to load.
        Internal,
        //!< An internet connection could not be found when attempting to load an ad.
        InternetUnavailable,
        //!< Too many attempts to load the same creative were made in a short period of time.
        TooManyConnections,
        //!< The requested impression has a different orientation from the one currently set in the application.
        WrongOrientation,
        //!< The first session interstitial has been disabled via the setup view on www.chartboost.com.
        FirstSessionInterstitialsDisabled,
        //!< The SDK was unable to fetch ad data from the Chartboost servers.
        NetworkFailure,
        //!< No ad was found for the requested impression.
        NoAdFound,
        //!< An ad was requested to be displayed, but another visible impression was already found to be onscreen and
        //!< therefore the requested ad couldn't be displayed.
        ImpressionAlreadyVisible = 8,
        //!< An ad was requested to be displayed, but the SDK was unable to obtain a reference to the parent application.
        NoHostActivity,
        //!< The impression was dismissed by the user prematurely, e.g. by pressing the 'back' button on Android.
        UserCancellation
    }
}
