/*
 * Wraps the Fyber ad SDK for a Unity scene. EnableAds starts the SDK, subscribes the callback
 * handlers and, after a ten-second coroutine delay, requests each enabled ad format. Each format
 * keeps three pieces of state: an enabled flag, a caching-in-progress guard that blocks duplicate
 * requests, and the last filled ad object. The SDK callbacks store or clear those ads and reset
 * the guards. The Start methods play a stored ad, or send a new request when none is held. Results
 * reach the game only through the static Action fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FyberPlugin;
using UnityEngine;
using Ad = FyberPlugin.Ad;
using Dranolio.PanLog;

namespace Dranolio.PanAd
{
    public class PanAd : MonoBehaviour
    {
        /// <summary>
        /// Raised with the format and Fill or NoFill when the SDK answers a request. It is also
        /// raised with NoFill when a banner is toggled while none is held, and with AdType.None and
        /// Fail on any request failure, because the failure callback carries no format.
        /// </summary>
        public static Action<AdType, AdNetworkResult> AdRequestResult;
        /// <summary>
        /// These events are static, so listeners receive them from every enabled instance and stay
        /// subscribed independently of this object's lifetime.
        /// </summary>
        public static Action<AdType> AdStarted;
        /// <summary>
        /// Raised from the SDK finish callback. It is also raised directly with NotAvailable when
        /// an interstitial, rewarded video or offer wall is started while none is held.
        /// </summary>
        public static Action<AdType, AdUserResult> AdFinished;
        /// <summary>
        /// Carries success and the coin delta from the virtual currency callbacks; on an error it
        /// always reports false with zero.
        /// </summary>
        public static Action<bool, double> AdRewardResult;

        /// <summary>
        /// Read only inside EnableAds, so changing it later has no effect until EnableAds runs
        /// again.
        /// </summary>
        public bool NativeLogs;

        [SerializeField]
        private string _userId;

        /// <summary>
        /// Only the Android app id and token are passed to the SDK start call in EnableAds.
        /// </summary>
        [SerializeField]
        private string _appIdAndroid;
        [SerializeField]
        private string _securityTokenAndroid;
        [SerializeField]
        private string _appIdIos;
        [SerializeField]
        private string _securityTokenIos;

        /// <summary>
        /// Per-format enabled flags, set by EnableAds and reassigned by RemoveAds; every Cache and
        /// Start method returns early when its flag is false.
        /// </summary>
        private bool _banner;
        private bool _interstitial;
        private bool _rewardedVideo;
        private bool _offerWall;

        /// <summary>
        /// Per-format guards that make the Cache methods skip a request while one is pending. The
        /// availability callbacks clear them, and the Start methods clear them before re-requesting
        /// so that a retry is sent even if an earlier request never answered.
        /// </summary>
        private bool _bannerCachingInProgress;
        private bool _interstitialCachingInProgress;
        private bool _rewardedVideoCachingInProgress;
        private bool _offerWallCachingInProgress;

        /// <summary>
        /// The last filled ad per format; null means nothing is ready. Interstitial, rewarded and
        /// offer wall ads are cleared in OnAdStarted, so each fill is started at most once.
        /// </summary>
        private Ad _rewardedVideoAd;
        private Ad _interstitialAd;
        private Ad _offerWallAd;
        /// <summary>
        /// Unlike the other formats, the banner is kept after it starts so it can be hidden and
        /// shown again.
        /// </summary>
        private BannerAd _bannerAd;
        /// <summary>
        /// Set after the first Start on the held banner; later shows call Show instead of Start. A
        /// new banner clears it, so its first show starts it.
        /// </summary>
        private bool _bannerAdStartCalled;
        
        private readonly PanLog.PanLog _log = new PanLog.PanLog(typeof(PanAd).Name, DebugLevels.Debug);
        /// <summary>
        /// Handle of the delayed first caching pass, kept so DisableAds can stop it before it
        /// fires.
        /// </summary>
        private Coroutine _cacheAds;

        
        /// <summary>
        /// Each call adds every handler again, so a second call without DisableAds in between makes
        /// every SDK callback run twice.
        /// </summary>
        public void EnableAds(bool banner, bool interstitial, bool rewardedVideo, bool offerWall)
        {
            User.SetGdprConsent(true);
            FyberLogger.EnableLogging(NativeLogs);
        
            Fyber.With(_appIdAndroid)
                .WithUserId(_userId)
                .WithSecurityToken(_securityTokenAndroid)
                .Start();
            
            FyberCallback.NativeError += OnNativeExceptionReceivedFromSdk;
            FyberCallback.AdAvailable += OnAdAvailable;
            FyberCallback.AdNotAvailable += OnAdNotAvailable;
            FyberCallback.RequestFail += OnRequestFail;
            FyberCallback.AdStarted += OnAdStarted;
            FyberCallback.AdFinished += OnAdFinished;

            FyberCallback.VirtualCurrencySuccess += OnCurrencyResponse;
            FyberCallback.VirtualCurrencyError += OnCurrencyErrorResponse;

            _banner = banner;
            _interstitial = interstitial;
            _rewardedVideo = rewardedVideo;
            _offerWall = offerWall;

            // StartCoroutine runs CacheAds up to its first yield at once, which is why the flags
            // must be stored before this line: CacheAds reads them immediately to mark formats as
            // caching.
            _cacheAds = StartCoroutine(CacheAds());
        }

        /// <summary>
        /// The flags are assigned rather than only cleared: each true argument disables its format
        /// and drops its stored ad, while each false argument sets its format enabled. For example,
        /// RemoveAds(true, false, false, false) disables banners and leaves the other three
        /// enabled, even if EnableAds had disabled them.
        /// </summary>
        public void RemoveAds(bool banner, bool interstitial, bool rewardedVideo, bool offerWall)
        {
            _banner = !banner;
            _interstitial = !interstitial;
            _rewardedVideo = !rewardedVideo;
            _offerWall = !offerWall;

            if (banner)
            {
                // The banner is destroyed through the SDK because it may be on screen; the other
                // formats are only dereferenced.
                if (_bannerAd != null)
                    _bannerAd.Destroy();
                _bannerAd = null;
            }
            
            if (interstitial)
                _interstitialAd = null;
            if (rewardedVideo)
                _rewardedVideoAd = null;
            if (offerWall)
                _offerWallAd = null;
        }

        /// <summary>
        /// Unsubscribes every handler so later SDK callbacks no longer reach this object, stops the
        /// pending first caching pass, then removes all four formats.
        /// </summary>
        public void DisableAds()
        {
            FyberCallback.NativeError -= OnNativeExceptionReceivedFromSdk;
            FyberCallback.AdAvailable -= OnAdAvailable;
            FyberCallback.AdNotAvailable -= OnAdNotAvailable;
            FyberCallback.RequestFail -= OnRequestFail;
            FyberCallback.AdStarted -= OnAdStarted;
            FyberCallback.AdFinished -= OnAdFinished;
            
            FyberCallback.VirtualCurrencySuccess -= OnCurrencyResponse;
            FyberCallback.VirtualCurrencyError -= OnCurrencyErrorResponse;

            if (_cacheAds != null)
            {
                StopCoroutine(_cacheAds);
                _cacheAds = null;
            }

            RemoveAds(true, true, true, true);
        }

        /// <summary>
        /// When a banner is already held, this returns without doing anything. Placing and showing
        /// the banner is done by ToggleBannerVisibility.
        /// </summary>
        public void StartBannerAd(bool top = false, bool reCacheIfFails = true)
        {
            if (!_banner)
            {
                _log.Error("Banner is disabled");
                return;
            }

            if (_bannerAd == null)
            {
                _log.Error("Banner Ad is null!");
                if (reCacheIfFails)
                {
                    // Clearing the guard first forces CacheBanner to send a new request even if an
                    // earlier one is still marked pending.
                    _bannerCachingInProgress = false;
                    CacheBanner();
                }
            }
        }

        /// <summary>
        /// With no banner held, this reports NoFill so the caller learns at once that nothing can
        /// be shown, while a new request may be on its way.
        /// </summary>
        public void ToggleBannerVisibility(bool show, bool top = false, bool reCacheIfFails = true)
        {
            if (!_banner)
            {
                _log.Error("Banner is disabled");
                return;
            }

            if (_bannerAd == null)
            {
                _log.Error("Banner Ad is null");
                if (reCacheIfFails)
                {
                    _bannerCachingInProgress = false;
                    CacheBanner();
                }
            
                AdRequestResult?.Invoke(AdType.Banner, AdNetworkResult.NoFill);
                return;
            }

            if (show)
            {
                    // The first show must call Start; after that, Show displays the same banner
                    // again at the chosen edge. For example, a show call starts the banner at the
                    // bottom, a hide call hides it, and a show call with top set shows it again at
                    // the top.
                    if (_bannerAdStartCalled)
                    {
                        if (top)
                            _bannerAd.DisplayAtTop().Show();
                        else
                            _bannerAd.DisplayAtBottom().Show();
                    }
                    else
                    {
                        if (top)
                            _bannerAd.DisplayAtTop().Start();
                        else
                            _bannerAd.DisplayAtBottom().Start();
                        _bannerAdStartCalled = true;
                    }
                    
                    
            }
            else
            {
                _bannerAd.Hide();
            }
        }

        /// <summary>
        /// Plays the held interstitial. OnAdStarted then clears the reference, so the next call
        /// finds null, reports NotAvailable and re-requests, unless a new fill has arrived first.
        /// </summary>
        public void StartInterstitialAd(bool reCacheIfFails = true)
        {
            if (!_interstitial)
            {
                _log.Error("Interstitial is disabled");
                return;
            }

            if (_interstitialAd == null)
            {
                _log.Error("Interstitial Ad is null!");
                if (reCacheIfFails)
                {
                    _interstitialCachingInProgress = false;
                    CacheInterstitial();
                }
                
                // Reported even when a re-request was just sent, because that request's outcome
                // arrives later through AdRequestResult.
                AdFinished?.Invoke(AdType.Interstitial, AdUserResult.NotAvailable);
                return;
            }

            _interstitialAd.Start();
        }

        /// <summary>
        /// The rewarded request turns off completion notification, so the outcome is learned only
        /// from the message mapped in OnAdFinished.
        /// </summary>
        public void StartRewardedVideo(bool reCacheIfFails = true)
        {
            if (!_rewardedVideo)
            {
                _log.Error("Rewarded Video is disabled");
                return;
            }
            
            if (_rewardedVideoAd == null)
            {
                _log.Error("Rewarded Video is null!");
                if (reCacheIfFails)
                {
                    _rewardedVideoCachingInProgress = false;
                    CacheRewardedVideo();
                }
                
                AdFinished?.Invoke(AdType.RewardedVideo, AdUserResult.NotAvailable);
                return;
            }
            
            _rewardedVideoAd.Start();
        }

        public void StartOfferWall(bool reCacheIfFails = true)
        {
            if (!_offerWall)
            {
                _log.Error("Offer Wall is disabled");
                return;
            }

            if (_offerWallAd == null)
            {
                _log.Error("Offer Wall is null");
                if (reCacheIfFails)
                {
                    _offerWallCachingInProgress = false;
                    CacheOfferWall();
                }

                AdFinished?.Invoke(AdType.OfferWall, AdUserResult.NotAvailable);
                return;
            }
            
            _offerWallAd.Start();
        }

        /// <summary>
        /// Marks enabled formats as caching straight away. During the delay, direct Cache calls are
        /// therefore refused, although Start calls still clear the guard and send a request. After
        /// the delay it clears all four guards and sends the first request for each enabled format.
        /// </summary>
        private IEnumerator CacheAds()
        {
            if (_banner)
                _bannerCachingInProgress = true;
            if (_interstitial)
                _interstitialCachingInProgress = true;
            if (_rewardedVideo)
                _rewardedVideoCachingInProgress = true;
            if (_offerWall)
                _offerWallCachingInProgress = true;

            // Real time is used, so a zero Time.timeScale, as set while an interstitial plays,
            // does not stall the delay.
            yield return new WaitForSecondsRealtime(10);

            // Guards for disabled formats are cleared too. Each Cache call below sets its own
            // guard again before requesting.
            _bannerCachingInProgress = false;
            _interstitialCachingInProgress = false;
            _rewardedVideoCachingInProgress = false;
            _offerWallCachingInProgress = false;

            if (_banner)
                CacheBanner();
            if (_interstitial)
                CacheInterstitial();
            if (_rewardedVideo)
                CacheRewardedVideo();
            if (_offerWall)
                CacheOfferWall();
        }
        
        /// <summary>
        /// Requests a smart-size banner. The filled ad arrives later through OnAdAvailable, which
        /// stores it and clears this guard.
        /// </summary>
        public void CacheBanner()
        {
            if (!_banner)
            {
                _log.Error("Banner is disabled");
                return;
            }

            if (_bannerCachingInProgress)
            {
                _log.Error("Banner is already caching");
                return;
            }

            _bannerCachingInProgress = true;
            
            BannerRequester.Create()
                .WithNetworkSize(AdMobNetworkBannerSizes.SMART_BANNER)
                .Request();
            
            _log.Debug("Smart Banner Requested for Android");
        }

        public void CacheInterstitial()
        {
            if (!_interstitial)
            {
                _log.Error("Interstitial is disabled");
                return;
            }

            if (_interstitialCachingInProgress)
            {
                _log.Error("Interstitial is already caching");
                return;
            }

            _interstitialCachingInProgress = true;
            
            InterstitialRequester.Create().Request();
        }

        public void CacheRewardedVideo()
        {
            if (!_rewardedVideo)
            {
                _log.Error("Rewarded Video is disabled");
                return;
            }

            if (_rewardedVideoCachingInProgress)
            {
                _log.Error("Rewarded Video is already caching");
                return;
            }

            _rewardedVideoCachingInProgress = true;
            
            RewardedVideoRequester.Create()
                .NotifyUserOnCompletion(false)
                .Request();
        }

        public void CacheOfferWall()
        {
            if (!_offerWall)
            {
                _log.Error("Offer Wall is disabled");
                return;
            }

            if (_offerWallCachingInProgress)
            {
                _log.Error("Offer Wall is already caching");
                return;
            }

            _offerWallCachingInProgress = true;
            
            OfferWallRequester.Create()
                .CloseOnRedirect(false)
                .Request();
        }
        
        //Callback Handlers
        private void OnNativeExceptionReceivedFromSdk(string message)
        {
            _log.Error(message);
        }
        
        /// <summary>
        /// Routes each fill by format: it stores the ad, clears the matching guard and reports
        /// Fill. A format outside the switch is reported as AdType.None. The banner is stored
        /// through an as-cast, so an ad that is not a BannerAd leaves _bannerAd null while Fill is
        /// still reported.
        /// </summary>
        private void OnAdAvailable(Ad ad)
        {
            var adType = AdType.None; 
            
            switch (ad.AdFormat)
            {
                case AdFormat.REWARDED_VIDEO:
                    _rewardedVideoAd = ad;
                    adType = AdType.RewardedVideo;
                    _rewardedVideoCachingInProgress = false;
                    break;
                case AdFormat.INTERSTITIAL:
                    _interstitialAd = ad;
                    adType = AdType.Interstitial;
                    _interstitialCachingInProgress = false;
                    break;
                case AdFormat.BANNER:
                    _bannerAd = ad as BannerAd;
                    _bannerAdStartCalled = false;
                    adType = AdType.Banner;
                    _bannerCachingInProgress = false;
                    break;
                case AdFormat.OFFER_WALL:
                    _offerWallAd = ad;
                    adType = AdType.OfferWall;
                    _offerWallCachingInProgress = false;
                    break;
            }
            
            AdRequestResult?.Invoke(adType, AdNetworkResult.Fill);
        }

        /// <summary>
        /// Clears both the stored ad and the guard, so the next Start call of that format reports
        /// NotAvailable and re-requests.
        /// </summary>
        private void OnAdNotAvailable(AdFormat adFormat)
        {
            var adType = AdType.None;
            
            switch (adFormat)
            {
                case AdFormat.REWARDED_VIDEO:
                    _rewardedVideoAd = null;
                    adType = AdType.RewardedVideo;
                    _rewardedVideoCachingInProgress = false;
                    break;
                case AdFormat.INTERSTITIAL:
                    _interstitialAd = null;
                    adType = AdType.Interstitial;
                    _interstitialCachingInProgress = false;
                    break;
                case AdFormat.BANNER:
                    _bannerAd = null;
                    adType = AdType.Banner;
                    _bannerCachingInProgress = false;
                    break;
                case AdFormat.OFFER_WALL:
                    _offerWallAd = null;
                    adType = AdType.OfferWall;
                    _offerWallCachingInProgress = false;
                    break;
            }
            
            AdRequestResult?.Invoke(adType, AdNetworkResult.NoFill);
        }

        /// <summary>
        /// No guard is cleared here, so Cache calls keep refusing the failed format until a Start
        /// call with reCacheIfFails clears its guard.
        /// </summary>
        private void OnRequestFail(RequestError error)
        {
            Debug.LogError("OnRequestError: " + error.Description);
            AdRequestResult?.Invoke(AdType.None, AdNetworkResult.Fail);
        }

        /// <summary>
        /// Clears the stored ad of the one-shot formats so it cannot be started twice, and pauses
        /// game time while an interstitial is up. The banner stays stored for later Show and Hide
        /// calls.
        /// </summary>
        private void OnAdStarted(Ad ad)
        {
            var adType = AdType.None;
            
            switch (ad.AdFormat)
            {
                case AdFormat.REWARDED_VIDEO:
                    _rewardedVideoAd = null;
                    adType = AdType.RewardedVideo;
                    _rewardedVideoCachingInProgress = false;
                    break;
                case AdFormat.INTERSTITIAL:
                    // Time stays at zero until OnAdFinished sets it to 1, which overwrites any
                    // time scale the game had set before the interstitial.
                    Time.timeScale = 0;
                    _interstitialAd = null;
                    adType = AdType.Interstitial;
                    _interstitialCachingInProgress = false;
                    break;
                case AdFormat.BANNER:
                    adType = AdType.Banner;
                    _bannerCachingInProgress = false;
                    break;
                case AdFormat.OFFER_WALL:
                    _offerWallAd = null;
                    adType = AdType.OfferWall;
                    _offerWallCachingInProgress = false;
                    break;
            }
            
            AdStarted?.Invoke(adType);
        }

        /// <summary>
        /// Maps the SDK result to AdUserResult. Only rewarded video looks at the message:
        /// CLOSE_FINISHED becomes Watched, CLOSE_ABORTED becomes Aborted, ERROR becomes Error, and
        /// any other message stays Unknown. The other formats always report Watched.
        /// </summary>
        private void OnAdFinished(AdResult result)
        {
            var adType = AdType.None;
            var adResult = AdUserResult.Unknown;
            
            switch (result.AdFormat)
            {
                case AdFormat.REWARDED_VIDEO:
                    switch (result.Message)
                    {
                        case "CLOSE_FINISHED":
                            adResult = AdUserResult.Watched;
                            break;
                        case "CLOSE_ABORTED":
                            adResult = AdUserResult.Aborted;
                            break;
                        case "ERROR":
                            adResult = AdUserResult.Error;
                            break;
                    }
                    adType = AdType.RewardedVideo;
                    break;
                case AdFormat.INTERSTITIAL:
                    Time.timeScale = 1;
                    adResult = AdUserResult.Watched;
                    adType = AdType.Interstitial;
                    break;
                case AdFormat.BANNER:
                    adType = AdType.Banner;
                    adResult = AdUserResult.Watched;
                    break;
                case AdFormat.OFFER_WALL:
                    adType = AdType.OfferWall;
                    adResult = AdUserResult.Watched;
                    break;
            }
            
            AdFinished?.Invoke(adType, adResult);
        }
        
        //Callbacks - virtual currency
        /// <summary>
        /// Receiving a successful response
        /// </summary>
        /// <param name="response">containing SDK application interface</param>
        private void OnCurrencyResponse(VirtualCurrencyResponse response)
        {
            _log.Info($"Delta of coins: {response.DeltaOfCoins}. Transaction ID: {response.LatestTransactionId}.\n" +
                      $"Curreny ID: {response.CurrencyId}. Currency Name: {response.CurrencyName}. Is the default currency?: {response.DefaultCurrency}");
            // The delta is passed through as the SDK reports it; nothing here ties the response to
            // a specific rewarded video.
            AdRewardResult?.Invoke(true, response.DeltaOfCoins);
        }

        /// <summary>
        /// Receiving a failed call with an error
        /// </summary>
        /// <param name="vcsError">Holds the error details</param>
        private void OnCurrencyErrorResponse(VirtualCurrencyErrorResponse vcsError)
        {
            _log.Error($"Delta of coins request failed.\nError Type: {vcsError.Type}\nError Code: {vcsError.Code}\nError Message: {vcsError.Message}");
            AdRewardResult?.Invoke(false, 0);
        }
        
        public void TestUI()
        {
            IntegrationAnalyzer.ShowTestSuite();
        }
    }
}
