/*
 * Wraps one MoPub interstitial ad unit in a three-state machine (NotLoading, Loading, Loaded)
 * driven by the static MoPubAndroidManager callbacks. Those callbacks are shared by all units, so
 * each handler ignores events whose unit id differs from Id. A unit starts loading in Start and
 * turns Loaded when the SDK reports success. After a show, dismissal or expiry it returns to
 * NotLoading and requests a new ad at once. After a failure it retries only once the network is
 * reachable. Init must set the unit id before Start sends the first request.
 */
using UnityEngine;

namespace Common.Marketing
{
    public class MopubUnit : MonoBehaviour
    {
        bool _waiting;
        InterstitialState _state;

        internal string Id
        {
            get;
            private set;
        }
        /// <summary>
        /// Returns true only when an ad was loaded and the show request was sent; otherwise nothing
        /// happens.
        /// </summary>
        internal bool TryToShow()
        {
            if (State == InterstitialState.Loaded)
            {
                ShowInterstitial();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks every 30 seconds; the first check that finds a network clears _waiting and ends
        /// the loop, loading only if no other load has started in the meantime.
        /// </summary>
        System.Collections.IEnumerator Wait()
        {
            Debug.Log(name + " mopub wait 30 seconds and retry");
            _waiting = true;
            while (_waiting)
            {
                yield return new WaitForSeconds(30);
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    _waiting = false;
                    if (State == InterstitialState.NotLoading)
                        LoadInterstitial();
                }
            }
        }

		internal void Init(string id)
        {
            Id = id;
        }

        /// <summary>
        /// The _waiting flag keeps at most one retry coroutine running when several failures arrive
        /// in a row.
        /// </summary>
        void WaitForGoodTime()
        {
            if (_waiting)
                return;

            StartCoroutine(Wait());
        }

        public delegate void StateChangedDelegate(MopubUnit mp);
        /// <summary>
        /// Starts with a logging handler, so the delegate is not null when the State setter invokes
        /// it; listeners add themselves with +=.
        /// </summary>
        public StateChangedDelegate OnStateChanged = (MopubUnit mp) =>
        { Debug.Log(mp.name + " mopub state changed. new state: " + mp.State); };
        public InterstitialState State
        {
            get
            {
                return _state;
            }
            set
            {
                // OnStateChanged fires only on a real change; assigning the current state again is
                // silent.
                if (_state != value)
                {
                    Debug.Log("new mopub state is " + value);
                    _state = value;
                    OnStateChanged(this);
                }
            }
        }

        public enum InterstitialState { NotLoading, Loading, Loaded }

        /// <summary>
        /// Subscriptions are paired with OnDisable, so the static events stop calling this unit
        /// while it is disabled or destroyed.
        /// </summary>
        void OnEnable()
        {
            MoPubAndroidManager.onInterstitialLoadedEvent += OnInterstitialLoadedEvent;
            MoPubAndroidManager.onInterstitialFailedEvent += OnInterstitialFailedEvent;
            MoPubAndroidManager.onInterstitialShownEvent += onInterstitialShownEvent;
            MoPubAndroidManager.onInterstitialClickedEvent += OnInterstitialClickedEvent;
            MoPubAndroidManager.onInterstitialDismissedEvent += OnInterstitialDismissedEvent;
            MoPubAndroidManager.onInterstitialExpiredEvent += OnInterstitialDidExpireEvent;
        }
        void OnDisable()
        {
            MoPubAndroidManager.onInterstitialLoadedEvent -= OnInterstitialLoadedEvent;
            MoPubAndroidManager.onInterstitialFailedEvent -= OnInterstitialFailedEvent;
            MoPubAndroidManager.onInterstitialShownEvent -= onInterstitialShownEvent;
            MoPubAndroidManager.onInterstitialClickedEvent -= OnInterstitialClickedEvent;
            MoPubAndroidManager.onInterstitialDismissedEvent -= OnInterstitialDismissedEvent;
            MoPubAndroidManager.onInterstitialExpiredEvent -= OnInterstitialDidExpireEvent;
        }
        void Start()
        {
			if (State == InterstitialState.NotLoading)
				LoadInterstitial();
        }
        void OnInterstitialDidExpireEvent(string unitId)
        {
            if (Id != unitId)
                return;

            Debug.Log(name + " mopub OnInterstitialDidExpireEvent");
            State = InterstitialState.NotLoading;
            LoadInterstitial();
        }
        void OnInterstitialLoadedEvent(string unitId)
        {
            if (Id != unitId)
                return;

            Debug.Log(name + " mopub onInterstitialLoadedEvent");
            State = InterstitialState.Loaded;
        }
        void OnInterstitialFailedEvent(string unitId)
        {
            if (Id != unitId)
                return;

            Debug.Log(name + " mopub onInterstitialFailedEvent");
            State = InterstitialState.NotLoading;
            WaitForGoodTime();
        }
        void onInterstitialShownEvent(string unitId)
        {
            if (Id != unitId)
                return;

            Debug.Log(name + " mopub onInterstitialShownEvent");
            // InterstitialViewed(true) fires before the reload, so listeners hear of the show
            // before the state moves through NotLoading to Loading.
            InterstitialViewed(true);
            State = InterstitialState.NotLoading;
            LoadInterstitial();
        }
        void OnInterstitialClickedEvent(string unitId)
        {
            if (Id != unitId)
                return;

            Debug.Log(name + " mopub onInterstitialClickedEvent");
        }
        void OnInterstitialDismissedEvent(string unitId)
        {
            if (Id != unitId)
                return;

            Debug.Log(name + " mopub onInterstitialDismissedEvent");
            InterstitialViewed(false);
            // A show has already started a new load, so after show then dismiss the state is
            // Loading here and a second request is skipped. The reload runs only when a dismissal
            // arrives without a preceding show.
            if (State != InterstitialState.Loading)
            {
                State = InterstitialState.NotLoading;
                LoadInterstitial();
            }
        }

        public void ShowInterstitial()
        {
            Debug.Log(name + " mopub ShowInterstitial");
            if (State != InterstitialState.Loaded)
            {
                Debug.LogWarning(name + " mopub interstitial not loaded");
                return;
            }
            MoPubAndroid.showInterstitalAd(Id);
        }
        public void LoadInterstitial()
        {
            Debug.Log(name + " mopub LoadInterstitial");
            // Calling out of order only logs a warning; the request is still sent and the state is
            // forced to Loading.
            if (State != InterstitialState.NotLoading)
            {
                Debug.LogWarning(name + " mopub shouldn't load now, current state " + State);
            }
            State = InterstitialState.Loading;
            MoPubAndroid.requestInterstitalAd(Id);
        }

        public delegate void InterstitialViewResultDelegate(bool isShown);
        /// <summary>
        /// Static and shared by every unit: it passes true after any unit's ad is shown and false
        /// after any unit's dismissal.
        /// </summary>
        public static InterstitialViewResultDelegate InterstitialViewed = (bool isShown) => { };
    }
}
