/*
 * Keeps the ad plugin in step with the player's ad and VIP state. Awake subscribes to the plugin,
 * purchase, VIP and view-change events and sets the first ad state from HasAds; OnDestroy removes
 * the same handlers. The banner is hidden when a view change starts and asked for again when the
 * main menu is reached. One rewarded video runs at a time, and its callback gets whether it was
 * watched. After a purchase or VIP change, ads are removed whenever HasAds has turned false.
 */
using System;
using Controllers;
using Dranolio.PanAd;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers;
using UnityEngine;
using Views;

namespace Selbevex.Scripts.Managers
{
    public class AdController : MonoBehaviour
    {
        [SerializeField] private PanAd _panAd;

        /// <summary>
        /// Callback of the running rewarded video; while it is not null, further ShowRewardedVideo
        /// calls are dropped.
        /// </summary>
        private Action<bool> _rewardedVideoFinished;

        /// <summary>
        /// The banner state last asked for. OnAdRequestResult reads it to show a banner that fills
        /// only after it was asked for.
        /// </summary>
        public bool BannerVisibility { get; private set; }

        /// <summary>
        /// Ads are shown only when ads are active and the player is not VIP.
        /// </summary>
        private static bool HasAds => (bool) Game.Instance.PlayerData.IsAdsActive && !(bool) Game.Instance.PlayerData.IsVip;

        private void Awake()
        {
            PanAd.AdFinished += OnAdFinished;
            PanAd.AdRequestResult += OnAdRequestResult;
            PlayerData.VipStateChanged += OnAdsStateChanged;
            IAPController.PurchaseItemSuccessful += OnPurchaseItemSuccessful;
            UIController.ViewChangeStarted += OnViewChangeStarted;
            UIController.ViewChanged += OnViewChanged;
            _panAd.EnableAds(HasAds, false, true, false);
        }

        private void OnDestroy()
        {
            PanAd.AdFinished -= OnAdFinished;
            PanAd.AdRequestResult -= OnAdRequestResult;
            PlayerData.VipStateChanged -= OnAdsStateChanged;
            IAPController.PurchaseItemSuccessful -= OnPurchaseItemSuccessful;
            UIController.ViewChangeStarted -= OnViewChangeStarted;
            UIController.ViewChanged -= OnViewChanged;
        }

        public void ToggleBanner(bool show)
        {
            // For a player without ads, or when the state does not change, nothing reaches the
            // plugin.
            if (!HasAds || show == BannerVisibility)
            {
                return;
            }

            BannerVisibility = show;
            _panAd.ToggleBannerVisibility(show);
        }

        // Calls back with true when the video was watched to its end.
        public void ShowRewardedVideo(Action<bool> finished)
        {
            if (_rewardedVideoFinished != null)
            {
                return;
            }

            _rewardedVideoFinished = finished;
            _panAd.StartRewardedVideo();
        }

        private void OnAdFinished(AdType adType, AdUserResult result)
        {
            if (adType != AdType.RewardedVideo || _rewardedVideoFinished == null)
            {
                return;
            }

            // The field is cleared before the callback runs, so the callback can start another
            // video at once.
            var finished = _rewardedVideoFinished;
            _rewardedVideoFinished = null;
            finished(result == AdUserResult.Watched);
        }

        private void OnAdRequestResult(AdType adType, AdNetworkResult result)
        {
            // A banner fill that arrives while the banner is wanted and ads are still on is shown
            // right away.
            if (adType == AdType.Banner && result == AdNetworkResult.Fill && BannerVisibility && HasAds)
            {
                _panAd.ToggleBannerVisibility(true);
            }
        }

        private void OnViewChangeStarted(ContentType contentType)
        {
            ToggleBanner(false);
        }

        private void OnViewChanged(ContentType contentType)
        {
            if (contentType == ContentType.MainMenu)
            {
                ToggleBanner(true);
            }
        }

        private void OnPurchaseItemSuccessful(UnityEngine.Purchasing.ProductMetadata metadata, IAPController.InAppProduct product, bool userInitiated)
        {
            // The argument is not read: OnAdsStateChanged works only from HasAds.
            OnAdsStateChanged(false);
        }

        private void OnAdsStateChanged(bool isVip)
        {
            // The rewarded video stays for everyone; the banner only for players who have ads.
            if (!HasAds)
            {
                // Reset so BannerVisibility does not report a banner that is being removed.
                BannerVisibility = false;
            }
            _panAd.RemoveAds(!HasAds, true, false, true);
        }
    }
}
