// Stand-in for Google Mobile Ads' rewarded video (GoogleMobileAds.Api): LoadAd loads the ad at once
// (OnAdLoaded); Show plays it at once, raising OnAdRewarded then OnAdClosed, and uses it up until the
// next LoadAd. It shows nothing and never fails to load. Also the in-app purchase interface that
// src/GoogleMobileAds/Android implements.
using System;

namespace GoogleMobileAds.Api
{
	public class RewardBasedVideoAd
	{
		private static RewardBasedVideoAd instance = new RewardBasedVideoAd();
		private bool loaded;

		public static RewardBasedVideoAd Instance
		{
			get { return instance; }
		}

		// A new start of the app (EngineLoop.Reset) has the SDK as a new process has it: no handlers
		// of an earlier run's objects and no ad.
		static RewardBasedVideoAd()
		{
			UnityEngine.EngineLoop.Restarting += delegate
			{
				instance = new RewardBasedVideoAd();
			};
		}

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		public void LoadAd(AdRequest request, string adUnitId)
		{
			loaded = true;
			if (OnAdLoaded != null)
				OnAdLoaded(this, EventArgs.Empty);
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		public void Show()
		{
			if (!loaded)
				return;
			loaded = false;
			if (OnAdRewarded != null)
				OnAdRewarded(this, new Reward());
			if (OnAdClosed != null)
				OnAdClosed(this, EventArgs.Empty);
		}
	}

	public class AdRequest
	{
		public class Builder
		{
			public Builder AddTestDevice(string deviceId)
			{
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class Reward : EventArgs
	{
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
	}

	// The game only casts it to int; it names no value.
	public enum PurchaseResolutionType
	{
	}

	public interface ICustomInAppPurchase
	{
		string ProductId { get; }

		void RecordResolution(PurchaseResolutionType resolution);
	}
}
