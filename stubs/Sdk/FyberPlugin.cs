/*
 * Stand-in for the Fyber ad network SDK (namespace FyberPlugin), plain: no network and no ad is
 * shown. A request fills on the next frame with an ad of its format; starting an ad raises
 * started and then finished at once (rewarded video with CLOSE_FINISHED); banners show, hide and
 * destroy. Each step is logged as "[Fyber] ...".
 */
using System;
using SdkStandIns;
using UnityEngine;

namespace FyberPlugin
{
    public enum AdFormat
    {
        REWARDED_VIDEO,
        INTERSTITIAL,
        BANNER,
        OFFER_WALL
    }

    public static class FyberCallback
    {
        public static event Action<string> NativeError;
        public static event Action<Ad> AdAvailable;
        public static event Action<AdFormat> AdNotAvailable;
        /// <summary>
        /// NativeError, AdNotAvailable, RequestFail and both virtual currency events are never
        /// raised in this stub, so every request fills; the Fyber SDK reports no fill and failed
        /// requests through these events.
        /// </summary>
        public static event Action<RequestError> RequestFail;
        public static event Action<Ad> AdStarted;
        public static event Action<AdResult> AdFinished;
        public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;
        public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;

        internal static void OnAdAvailable(Ad ad) => AdAvailable?.Invoke(ad);
        internal static void OnAdStarted(Ad ad) => AdStarted?.Invoke(ad);
        internal static void OnAdFinished(AdResult result) => AdFinished?.Invoke(result);
    }

    public static class FyberLogger
    {
        public static void EnableLogging(bool enable)
        {
            Debug.Log("[Fyber] native logging " + (enable ? "on" : "off"));
        }
    }

    public static class User
    {
        public static void SetGdprConsent(bool consent)
        {
            Debug.Log("[Fyber] GDPR consent " + consent);
        }
    }

    public class Fyber
    {
        private readonly string _appId;
        private string _userId;

        private Fyber(string appId)
        {
            _appId = appId;
        }

        public static Fyber With(string appId)
        {
            return new Fyber(appId);
        }

        public Fyber WithUserId(string userId)
        {
            _userId = userId;
            return this;
        }

        public Fyber WithSecurityToken(string securityToken)
        {
            return this;
        }

        public void Start()
        {
            Debug.Log(string.Format("[Fyber] started, app {0}, user {1}", _appId, _userId));
        }
    }

    public class Ad
    {
        public AdFormat AdFormat { get; }

        internal Ad(AdFormat adFormat)
        {
            AdFormat = adFormat;
        }

        public virtual void Start()
        {
            Debug.Log("[Fyber] " + AdFormat + " started");
            FyberCallback.OnAdStarted(this);
            Debug.Log("[Fyber] " + AdFormat + " finished");
            FyberCallback.OnAdFinished(new AdResult(AdFormat, AdFormat == AdFormat.REWARDED_VIDEO ? "CLOSE_FINISHED" : "CLOSE"));
        }
    }

    public class BannerAd : Ad
    {
        private string _position = "bottom";

        internal BannerAd() : base(AdFormat.BANNER)
        {
        }

        public BannerAd DisplayAtTop()
        {
            _position = "top";
            return this;
        }

        public BannerAd DisplayAtBottom()
        {
            _position = "bottom";
            return this;
        }

        public override void Start()
        {
            Debug.Log("[Fyber] banner started at the " + _position);
            FyberCallback.OnAdStarted(this);
        }

        public void Show()
        {
            Debug.Log("[Fyber] banner shown at the " + _position);
        }

        public void Hide()
        {
            Debug.Log("[Fyber] banner hidden");
        }

        public void Destroy()
        {
            Debug.Log("[Fyber] banner destroyed");
        }
    }

    public class AdResult
    {
        public AdFormat AdFormat { get; }
        public string Message { get; }

        internal AdResult(AdFormat adFormat, string message)
        {
            AdFormat = adFormat;
            Message = message;
        }
    }

    public class RequestError
    {
        public string Description { get; internal set; }
    }

    public class VirtualCurrencyResponse
    {
        public double DeltaOfCoins { get; internal set; }
        public string LatestTransactionId { get; internal set; }
        public string CurrencyId { get; internal set; }
        public string CurrencyName { get; internal set; }
        public bool DefaultCurrency { get; internal set; }
    }

    public class VirtualCurrencyErrorResponse
    {
        public string Type { get; internal set; }
        public string Code { get; internal set; }
        public string Message { get; internal set; }
    }

    public enum AdMobNetworkBannerSizes
    {
        SMART_BANNER
    }

    public abstract class Requester
    {
        private readonly AdFormat _adFormat;

        protected Requester(AdFormat adFormat)
        {
            _adFormat = adFormat;
        }

        /// <summary>
        /// Fills on the next frame with an ad of this requester's format.
        /// </summary>
        public void Request()
        {
            Debug.Log("[Fyber] " + _adFormat + " requested");
            SdkRunner.Later(0f, () =>
            {
                Debug.Log("[Fyber] " + _adFormat + " filled");
                FyberCallback.OnAdAvailable(_adFormat == AdFormat.BANNER ? new BannerAd() : new Ad(_adFormat));
            });
        }
    }

    public class BannerRequester : Requester
    {
        private BannerRequester() : base(AdFormat.BANNER)
        {
        }

        public static BannerRequester Create()
        {
            return new BannerRequester();
        }

        /// <summary>
        /// The size is ignored here; in the Fyber SDK it picks the AdMob banner size.
        /// </summary>
        public BannerRequester WithNetworkSize(AdMobNetworkBannerSizes size)
        {
            return this;
        }
    }

    public class InterstitialRequester : Requester
    {
        private InterstitialRequester() : base(AdFormat.INTERSTITIAL)
        {
        }

        public static InterstitialRequester Create()
        {
            return new InterstitialRequester();
        }
    }

    public class RewardedVideoRequester : Requester
    {
        private RewardedVideoRequester() : base(AdFormat.REWARDED_VIDEO)
        {
        }

        public static RewardedVideoRequester Create()
        {
            return new RewardedVideoRequester();
        }

        public RewardedVideoRequester NotifyUserOnCompletion(bool notify)
        {
            return this;
        }
    }

    public class OfferWallRequester : Requester
    {
        private OfferWallRequester() : base(AdFormat.OFFER_WALL)
        {
        }

        public static OfferWallRequester Create()
        {
            return new OfferWallRequester();
        }

        public OfferWallRequester CloseOnRedirect(bool close)
        {
            return this;
        }
    }

    public static class IntegrationAnalyzer
    {
        public static void ShowTestSuite()
        {
            Debug.Log("[Fyber] integration test suite (nothing to show here)");
        }
    }
}
