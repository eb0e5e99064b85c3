/*
 * Wraps the ironSource banner API as an AdUnit. ShowAd either requests a SMART banner or
 * redisplays one that is loaded but hidden. The SDK callbacks registered in InitAdHandlers update
 * the shared IsAdLoaded, IsAdInView and RetryAttempt state, re-raise the public events and fire
 * "banner" tracking. InitBannerAdUnit has to set the position before the first ShowAd, because
 * LoadAd reads it.
 */
#pragma warning disable
using System;
using UnityEngine;

public class IronSourceBannerAd : AdUnit
{
	// Attaching IronSource Events
	public Action<IronSourceAdInfo> OnAdLoadedEvent;
	public Action<IronSourceError> OnAdFailedEvent;
	public Action<IronSourceAdInfo> OnAdClickedEvent;
	public Action<IronSourceAdInfo> OnAdScreenPresented;
	public Action<IronSourceAdInfo> OnAdScreenDismissed;
	public Action<IronSourceAdInfo> OnAdLeftApplication;
	public Action OnAdShownEvent;
	public Action OnBannerAdRequested;
	public Action OnAdHided;
	public Action LoadAmazonBannerBids;

	private IronSourceBannerPosition _adPosition;

	private IronSourceBannerPosition ADPosition
	{
		get => _adPosition;
		set => _adPosition = value;
	}

	public void InitBannerAdUnit(string id, AdType adType, IronSourceBannerPosition adPosition)
	{
		InitAdUnit(id, adType);
		ADPosition = adPosition;
	}

	public override void InitAdHandlers()
	{
		IronSourceBannerEvents.onAdLoadedEvent += BannerAdLoadedEvent;
		IronSourceBannerEvents.onAdLoadFailedEvent += BannerAdLoadFailedEvent;
		IronSourceBannerEvents.onAdClickedEvent += BannerAdClickedEvent;
		IronSourceBannerEvents.onAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
		IronSourceBannerEvents.onAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
		IronSourceBannerEvents.onAdLeftApplicationEvent += BannerAdLeftApplicationEvent;
	}

	private void BannerAdLeftApplicationEvent(IronSourceAdInfo adInfo)
	{
		OnAdLeftApplication?.Invoke(adInfo);
	}

	private void BannerAdScreenDismissedEvent(IronSourceAdInfo adInfo)
	{
		OnAdScreenDismissed?.Invoke(adInfo);
		IronSourceAdMediation.FireMediationTracking("banner", "close", "", "", "", "");
	}

	private void BannerAdScreenPresentedEvent(IronSourceAdInfo adInfo)
	{
		OnAdScreenPresented?.Invoke(adInfo);
	}

	private void BannerAdClickedEvent(IronSourceAdInfo adInfo)
	{
		OnAdClickedEvent?.Invoke(adInfo);
		IronSourceAdMediation.FireMediationTracking("banner", "click", "", "", "", "");
	}

	/// <summary>
	/// A failed load clears IsAdLoaded and counts the attempt. The count goes out with the next
	/// "request" tracking and resets to zero on success.
	/// </summary>
	private void BannerAdLoadFailedEvent(IronSourceError obj)
	{
		OnAdFailedEvent?.Invoke(obj);
		IsAdLoaded = false;
		RetryAttempt++;
		IronSourceAdMediation.FireMediationTracking("banner", "load_fail", "", obj.getDescription(), "", "");
	}

	/// <summary>
	/// A load marks the banner as both loaded and in view, so ShowAd does nothing until HideAd
	/// clears IsAdInView. Load duration is LoadTime minus the RequestTime stamped in ShowAd, for
	/// example 1500 - 1200 = 300.
	/// </summary>
	private void BannerAdLoadedEvent(IronSourceAdInfo adInfo)
	{
		OnAdLoadedEvent?.Invoke(adInfo);
		IsAdLoaded = true;
		IsAdInView = true;
		RetryAttempt = 0;
		LoadTime = AdUtils.GetCurrentTimestamp();
		var loadTime = LoadTime - RequestTime;
		IronSourceAdMediation.FireMediationTracking("banner", "load", "", "", loadTime.ToString(), "");
	}

	public override void HideAd()
	{
		if (IsAdInView)
		{
			IronSource.Agent.hideBanner();
			IsAdInView = false;
			OnAdHided?.Invoke();
			IronSourceAdMediation.FireMediationTracking("banner", "hidden", "", "", "", "");
		}
	}

	/// <summary>
	/// Clearing all three flags makes the next ShowAd take the load branch again.
	/// </summary>
	public void DestroyBanner()
	{
		IronSource.Agent.destroyBanner();
		IsAdInView = false;
		IsAdFetchInProgress = false;
		IsAdLoaded = false;
	}

	private void LoadAd()
	{
		// When Amazon bidding is on, its bid request is issued before the banner load.
		if (IronSourceSegmentConfig.AmazonAdNetworkEnabled)
		{
			LoadAmazonBannerBids?.Invoke();
		}

		IronSource.Agent.loadBanner(IronSourceBannerSize.SMART, ADPosition);
	}

	public override void ShowAd()
	{
		// With nothing loaded and nothing showing, ShowAd starts a load and returns, and the
		// loaded callback marks the banner in view. RequestTime is stamped after the request goes
		// out.
		if (!IsAdLoaded && !IsAdInView)
		{
			LoadAd();
			OnBannerAdRequested?.Invoke();
			IronSourceAdMediation.FireMediationTracking("banner", "request", "", "", RetryAttempt.ToString(), "");
			RequestTime = AdUtils.GetCurrentTimestamp();

			return;
		}

		// A banner that is loaded but hidden is shown again without a new load; one that is loaded
		// and visible is left as it is.
		if (!IsAdInView)
		{
			IronSource.Agent.displayBanner();
			IsAdInView = true;
			OnAdShownEvent?.Invoke();
		}
	}
}
