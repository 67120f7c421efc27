// Stand-in for the Google Mobile Ads plugin, written for this project (the members missing beside
// src/GoogleMobileAds). No ad is fetched: loads succeed at once, unless AdNetwork.offline is set,
// and what would be seen prints through EngineLoop.Log as "[ad] ...". Events are raised on the
// frame loop's thread, as the plugin raised them on Unity's main thread: load results at the next
// frame (EngineLoop.Post; a failed load only), show results during the Show call.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>The stand-in's network: while offline is set, every ad load fails.</summary>
    public static class AdNetwork
    {
        public static bool offline;
    }

    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();

        private AdSize()
        {
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class Reward : EventArgs
    {
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }

    public class BannerView
    {
        private bool loaded;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        /// <summary>Loads the banner, which then shows (as the plugin's banners do). Offline: nothing.</summary>
        public void LoadAd(AdRequest request)
        {
            if (AdNetwork.offline) return;
            loaded = true;
            EngineLoop.Log("[ad] banner loaded");
        }

        public void Show()
        {
            if (!loaded) return;
            EngineLoop.Log("[ad] banner shown");
        }

        public void Hide()
        {
            if (!loaded) return;
            EngineLoop.Log("[ad] banner hidden");
        }
    }

    public class InterstitialAd
    {
        private bool loaded;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            if (AdNetwork.offline)
            {
                EngineLoop.Post(() =>
                {
                    EventHandler<AdFailedToLoadEventArgs> h = OnAdFailedToLoad;
                    if (h != null) h(this, new AdFailedToLoadEventArgs());
                });
                return;
            }
            loaded = true;
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        /// <summary>Shows the ad; the player closes it at once (OnAdClosed).</summary>
        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            EngineLoop.Log("[ad] interstitial shown");
            EventHandler<EventArgs> h = OnAdClosed;
            if (h != null) h(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            loaded = false;
        }
    }

    /// <summary>The one reward video; its handlers stay until the engine resets.</summary>
    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd instance;
        private bool loaded;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        private RewardBasedVideoAd()
        {
        }

        // A reset of the engine starts with a fresh video: not loaded, no handlers. The loop keeps
        // its subscribers across resets, so this is added once.
        static RewardBasedVideoAd()
        {
            EngineLoop.Resetting += () => instance = null;
        }

        public static RewardBasedVideoAd Instance
        {
            get
            {
                if (instance == null) instance = new RewardBasedVideoAd();
                return instance;
            }
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (AdNetwork.offline)
            {
                loaded = false;
                EngineLoop.Post(() =>
                {
                    EventHandler<AdFailedToLoadEventArgs> h = OnAdFailedToLoad;
                    if (h != null) h(this, new AdFailedToLoadEventArgs());
                });
                return;
            }
            loaded = true;
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        /// <summary>Plays the video to its end: OnAdRewarded, then OnAdClosed.</summary>
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            EngineLoop.Log("[ad] reward video shown");
            EventHandler<Reward> rewarded = OnAdRewarded;
            if (rewarded != null) rewarded(this, new Reward());
            EventHandler<EventArgs> closed = OnAdClosed;
            if (closed != null) closed(this, EventArgs.Empty);
        }
    }
}
