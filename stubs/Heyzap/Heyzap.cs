// Stand-in for the Heyzap ad SDK: Fetch makes an ad available, Show prints what was shown and uses
// it up; a rewarded ad always plays to its end. Banners print where they show and when they hide.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public static void Start(string publisherId, int options) { }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);
        static AdDisplayListener listener;
        static bool available;
        public static void SetDisplayListener(AdDisplayListener l) => listener = l;
        public static void Fetch() => available = true;
        public static bool IsAvailable() => available;
        public static void Show()
        {
            if (!available) return;
            available = false;
            Debug.Log("ad: rewarded video shown");
            listener?.Invoke("show", null);
            listener?.Invoke("incentivized_result_complete", null);
            listener?.Invoke("hide", null);
        }
    }

    public static class HZInterstitialAd
    {
        static bool available;
        public static void Fetch() => available = true;
        public static bool IsAvailable() => available;
        public static void Show() { if (available) Debug.Log("ad: interstitial shown"); available = false; }
    }

    public static class HZVideoAd
    {
        static bool available;
        public static void Fetch() => available = true;
        public static bool IsAvailable() => available;
        public static void Show() { if (available) Debug.Log("ad: video shown"); available = false; }
    }

    public class HZBannerShowOptions
    {
        public string Position;
    }

    public static class HZBannerAd
    {
        public static void ShowWithOptions(HZBannerShowOptions options) => Debug.Log("ad: banner shown at the " + options.Position);
        public static void Hide() => Debug.Log("ad: banner hidden");
    }
}
