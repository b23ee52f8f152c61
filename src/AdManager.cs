/*
 * Wraps the Heyzap ad SDK in static helpers for rewarded, video, interstitial and banner ads.
 * Start registers a display listener, starts the SDK and prefetches three ad types. ShowReward
 * stores one callback in the shared static event, and the listener runs it when the rewarded ad
 * completes, then clears it and fetches another. The video and interstitial helpers fetch again
 * after each call so the next ad can load.
 */
using UnityEngine;
using UnityEngine.Events;
using Heyzap;

public class AdManager : Singleton<AdManager>
{

	// Use this for initialization
	public void Start()
	{
		var adListener = new HZIncentivizedAd.AdDisplayListener((adState, adTag) =>
		{
			// Only the completion state grants the reward; other states leave the callback in
			// place until the next ShowReward replaces it.
			if (adState.Equals("incentivized_result_complete"))
			{
				OnRewardCompleteOneShot.Invoke();
				// Clearing after the invoke makes each callback fire at most once.
				OnRewardCompleteOneShot.RemoveAllListeners();

				HZIncentivizedAd.Fetch();
			}
		});
		HZIncentivizedAd.SetDisplayListener(adListener);

		HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);

		HZIncentivizedAd.Fetch();
		HZInterstitialAd.Fetch();
		HZVideoAd.Fetch();
	}

	/// <summary>
	/// Static and shared, so it is used no matter which instance ran Start; ShowReward keeps at
	/// most one listener in it.
	/// </summary>
	public static UnityEvent OnRewardCompleteOneShot = new UnityEvent();

	static HZIncentivizedAd.AdDisplayListener am;
	public static bool ShowVideo()
	{
		// Returns false when no video is loaded, so the caller knows nothing was shown; a fetch is
		// started either way.
		if(HZVideoAd.IsAvailable())
		{
			HZVideoAd.Show();
			HZVideoAd.Fetch();
			return true;
		}
		HZVideoAd.Fetch();
		return false;
	}

	public static void ShowStatic()
	{
		if(HZInterstitialAd.IsAvailable())
		{
			HZInterstitialAd.Show();
		}
		HZInterstitialAd.Fetch();
	}

	public static void ShowBanner(string Position)
	{
		HZBannerShowOptions Options = new HZBannerShowOptions();
		Options.Position = Position;
		HZBannerAd.ShowWithOptions(Options);
	}

	public static void HideBanner()
	{
		HZBannerAd.Hide();
	}

	public static void ShowReward(UnityAction Callback)
	{
		if(HZIncentivizedAd.IsAvailable())
		{
			// Drops any callback left from an unfinished earlier reward so it cannot be granted by
			// this ad.
			OnRewardCompleteOneShot.RemoveAllListeners();
	        OnRewardCompleteOneShot.AddListener(Callback);
			HZIncentivizedAd.Show();
		}
		else
		{
			// When no ad is ready the callback is never registered and never called.
			HZIncentivizedAd.Fetch();
		}
	}
}
