/*
 * Drives the subscription offer overlay, which replaces the current UI view while it is open. Open
 * fills the header, button and disclosure texts with store prices, or fallback prices when the
 * monthly product is missing. With specialVip it uses the Deeplink text variants, a background
 * video and plain sub text. Otherwise it runs a looping carousel of image/text pairs and shows the
 * restore button and benefit texts. The close button appears after a delay. Close cancels the
 * carousel tweens, keeps the item list in step with where the items sit, restores the previous
 * view and banner, and raises Closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selbevex.Scripts.Controllers;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Random = System.Random;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace Selbevex.Scripts.Views
{
	public class SubscriptionPopup : MonoBehaviour
	{
		#region Inspector

		/// <summary>
		/// Carousel items in their left-to-right order; the coroutine and MoveFirstToLast rotate
		/// this list, so its order changes at runtime.
		/// </summary>
		[SerializeField] private List<ImageTextWrapper> _imageTextPairs;
		[SerializeField] private RectTransform _spawnPoint;
		/// <summary>
		/// Colour blended into an item's text as that item's image nears x = 0.
		/// </summary>
		[SerializeField] private Color _highlightColor;

		[SerializeField] private Text _header;
		[SerializeField] private Text _subText;
		[SerializeField] private Text[] _benefitsTexts;

		[SerializeField] private Text _monthlySubscriptionText;
		[SerializeField] private Text _monthlySubscriptionSubText;
		[SerializeField] private Text _yearlySubscriptionText;
		[SerializeField] private Text _yearlySubscriptionSubText;
		[SerializeField] private Text _subscriptionDetailsText;
		[SerializeField] private Button _closeButton;
		[SerializeField] private Button _restoreButton;
		[SerializeField] private VideoPlayer _bgVideoFeed;

		[SerializeField] private GameObject _autoSlideArea;

		[SerializeField] private UnityEngine.Analytics.RemoteSettings _remoteSettingsComponent;

		#endregion

		/// <summary>
		/// The Deeplink-suffixed fields mirror these and are used when Open is called with
		/// specialVip set.
		/// </summary>
		public string HeaderText = "Join the <b><i>FIRST CLASS</i></b> now!";

		public string SubText = "+ Access all the future planes\n" +
		                        "+ Unlock all current planes\n" +
		                        "+ Permanent coin magnet\n" +
		                        "+ Remove the ads";

		public string MonthlyButtonText = "TRY FOR FREE!";
		/// <summary>
		/// {0} is replaced by the formatted monthly price, for example "TRY 99.55".
		/// </summary>
		public string MonthlyButtonSubText = "After 3 days of trial {0}/month";
		public string YearlyButtonText = "ANNUAL PLAN";
		public string YearlyButtonSubText = "12 MONTH / {0}";
		public float CloseButtonDuration = 3f;

		public string HeaderTextDeeplink = "Join the <b><i>FIRST CLASS</i></b> now!";

		public string SubTextDeeplink = "+ Access all the future planes\n" +
		                                "+ Unlock all current planes\n" +
		                                "+ Permanent coin magnet\n" +
		                                "+ Remove the ads";

		public string MonthlyButtonTextDeeplink = "TRY FOR FREE!";
		public string MonthlyButtonSubTextDeeplink = "After 3 days of trial {0}/month";
		public string YearlyButtonTextDeeplink = "ANNUAL PLAN";
		public string YearlyButtonSubTextDeeplink = "12 MONTH / {0}";
		public float CloseButtonDurationDeeplink = 3f;

		#region Non-Serialized Variables

		private Coroutine _animationCoroutine;
		private float _slideDistance;

		public static event Action Closed;

		#endregion

		/// <summary>
		/// One slide step is the distance between the first two items' anchored positions, so the
		/// list needs at least two entries.
		/// </summary>
		private void Awake()
		{
			_slideDistance = Vector2.Distance(_imageTextPairs[0].Image.rectTransform.anchoredPosition, _imageTextPairs[1].Image.rectTransform.anchoredPosition);			
		}

		/// <summary>
		/// Tween handles from the carousel's current cycle only; the coroutine clears the list at
		/// the start of every cycle.
		/// </summary>
		private List<TweenInfo> _tweenInfos = new List<TweenInfo>();

		public void Open(bool specialVip = false)
		{
			if (Game.Instance.AdController.BannerVisibility)
			{
				Game.Instance.AdController.ToggleBanner(false);
			}
			
			// Asks the RemoteSettings component to apply updated values before the text fields are
			// read below.
			_remoteSettingsComponent.RemoteSettingsUpdated();

			Game.Instance.UIController.CurrentViewObject.SetActive(false);
			var monthlyProduct = Game.Instance.IAPController.GetUnityProduct(IAPController.InAppProductId.sub_monthly_new);
			var yearlyProduct = Game.Instance.IAPController.GetUnityProduct(IAPController.InAppProductId.sub_yearly);

			// Fallback values shown when no monthly store product is returned.
			var store = "Google Play";
			var monthlyPrice = $"{"TRY"} {99.55:0.00}";
			var yearlyPrice = $"{"TRY"} {300.55:0.00}";

			// Only the monthly product is checked; when it is found, both prices come from store
			// metadata.
			if (monthlyProduct != null)
			{
				monthlyPrice = $"{monthlyProduct.metadata.isoCurrencyCode} {monthlyProduct.metadata.localizedPrice:0.00}";
				yearlyPrice = $"{yearlyProduct.metadata.isoCurrencyCode} {yearlyProduct.metadata.localizedPrice:0.00}";
			}

			// Trim('"') strips leading and trailing double-quote characters from the chosen text.
			_header.text = (specialVip ? HeaderTextDeeplink : HeaderText).Trim('"');
			_subText.text = (specialVip ? SubTextDeeplink : SubText).Trim('"');

			_monthlySubscriptionText.text = (specialVip ? MonthlyButtonTextDeeplink : MonthlyButtonText).Trim('"');
			// An empty template formats to an empty string, and the next line then hides the sub
			// text object.
			_monthlySubscriptionSubText.text = string.Format((specialVip ? MonthlyButtonSubTextDeeplink : MonthlyButtonSubText).Trim('"'), monthlyPrice);
			_monthlySubscriptionSubText.gameObject.SetActive(!string.IsNullOrEmpty(_monthlySubscriptionSubText.text));

			// Arguments fill the disclosure in order: monthly price, yearly price, store name.
			_subscriptionDetailsText.text = string.Format("To get all the benefits mentioned above, you can become vip by being a monthly subscriber which is free in first 3 days. After 3-day free trial period, your subscription will renew monthly for {0} per month. The yearly subscription renews annually for {1} per year. The fee is charged to your {2} account. Subscription is renewed unless its turned off 24h before the period ends; account will be charged for renewal as well. You may turn it off in your account settings. Any unused portion of a free trial period, if offered, will be forfeited when user purchases a subscription.", monthlyPrice, yearlyPrice,store);

			_yearlySubscriptionText.text = (specialVip ? YearlyButtonTextDeeplink : YearlyButtonText).Trim('"');
			// For example "12 MONTH / {0}" with "TRY 300.55" becomes "12 MONTH / TRY 300.55".
			_yearlySubscriptionSubText.text = string.Format((specialVip ? YearlyButtonSubTextDeeplink : YearlyButtonSubText).Trim('"'), yearlyPrice);
			_yearlySubscriptionSubText.gameObject.SetActive(!string.IsNullOrEmpty(_yearlySubscriptionSubText.text));

			_restoreButton.gameObject.SetActive(!specialVip);

			gameObject.SetActive(true);

			_bgVideoFeed.gameObject.SetActive(specialVip);
			_bgVideoFeed.enabled = specialVip;

			_autoSlideArea.gameObject.SetActive(!specialVip);
			_subText.gameObject.SetActive(specialVip);
			foreach (var text in _benefitsTexts)
			{
				text.gameObject.SetActive(!specialVip);
			}

			// The close button stays hidden for CloseButtonDuration (or its Deeplink variant)
			// seconds, then CoroutineController re-enables it.
			_closeButton.gameObject.SetActive(false);

			CoroutineController.DoAfterGivenTime((specialVip ? CloseButtonDurationDeeplink : CloseButtonDuration), () =>
			{
				_closeButton.gameObject.SetActive(true);
			});

			// The carousel runs only in the standard layout, which is the only layout where its
			// auto-slide area is shown.
			if (!specialVip)
			{
				_animationCoroutine = CoroutineController.Instance.StartChildCoroutine(ChangeFocusedItemAnimation());
			}
		}

		/// <summary>
		/// Restores the view hidden by Open and stops the carousel coroutine before touching its
		/// tweens.
		/// </summary>
		public void Close()
		{
			Game.Instance.UIController.CurrentViewObject.SetActive(true);
			gameObject.SetActive(false);
			CoroutineController.Instance.StopChildCoroutine(_animationCoroutine);

			if (_tweenInfos.Count > 0)
			{
				// This must be read before cancelling, because after the cancel the first tween no
				// longer counts as running.
				var firstItemsTweenInProgress = LeanTween.isTweening(_tweenInfos[0].LTDescr.uniqueId);
				foreach (var item in _tweenInfos)
				{
					// Passing true runs each tween's onComplete, which snaps its item to the
					// target x and sets the final text colour.
					LeanTween.cancel(item.GameObject, item.LTDescr.uniqueId, true);
				}

				// If a cycle was cut short, the coroutine never reaches its own MoveFirstToLast,
				// so it is done here to keep list order matching positions.
				if (firstItemsTweenInProgress)
				{
					MoveFirstToLast();
				}

				_tweenInfos.Clear();
			}
			
			// The banner comes back only when ads are active and the player is not VIP.
			if (Game.Instance.PlayerData.IsAdsActive && !Game.Instance.PlayerData.IsVip)
			{
				Game.Instance.AdController.ToggleBanner(true);
			}
			
			Closed?.Invoke();
		}

		/// <summary>
		/// The popup closes as soon as the purchase is started, without waiting for a purchase
		/// result.
		/// </summary>
		public void OnSubscriptionButtonClicked()
		{
			Game.Instance.IAPController.BuyItem(IAPController.InAppProductId.sub_monthly_new);
			Close();
		}

		public void OnYearlySubButtonClicked()
		{
			Game.Instance.IAPController.BuyItem(IAPController.InAppProductId.sub_yearly);
			Close();
		}

		public void OnRestoreButtonClicked()
		{
			Game.Instance.IAPController.RestorePurchases();
		}

		/// <summary>
		/// Opens the privacy policy page in the platform browser through Application.OpenURL.
		/// </summary>
		public void OnPrivacyPolicyClicked()
		{
			Application.OpenURL("http://www.studio.example/en/privacy-policy/");
		}

		public void OnTermsOfUseClicked()
		{
			Application.OpenURL("http://www.studio.example/en/terms-and-conditions/");
		}

		/// <summary>
		/// Each cycle moves every item left by one slide step over 1 s (easeInOutBack), waits for
		/// all of them, recycles the first item, then pauses 1 s.
		/// </summary>
		private IEnumerator ChangeFocusedItemAnimation()
		{
			while (true)
			{
				int i = 0;
				_tweenInfos.Clear();
				foreach (ImageTextWrapper wrapper in _imageTextPairs)
				{
					// Target x is taken from the item's current x, so each cycle continues from
					// wherever the items were left.
					var targetX = wrapper.Image.rectTransform.anchoredPosition.x - _slideDistance;
					var wrapper1 = wrapper;
					_tweenInfos.Add(new TweenInfo(LeanTween.value(wrapper.Image.gameObject, wrapper.Image.rectTransform.anchoredPosition.x, targetX, 1f).setEase(LeanTweenType.easeInOutBack).setOnUpdate((float value) =>
					{
						wrapper1.Image.rectTransform.anchoredPosition = new Vector2(value, wrapper1.Image.rectTransform.anchoredPosition.y);
						// Highlight weight is 1 − |x / slideDistance|: with a step of 200, x = 50
						// gives 0.75, and x at ±200 or beyond gives white because Color.Lerp
						// clamps t.
						wrapper1.Text.color = Color.Lerp(Color.white, _highlightColor, 1f - Mathf.Abs(wrapper1.Image.rectTransform.anchoredPosition.x / _slideDistance));
					}).setOnComplete(() =>
					{
						wrapper1.Image.rectTransform.anchoredPosition = new Vector2(targetX, wrapper1.Image.rectTransform.anchoredPosition.y);
						wrapper1.Text.color = Color.Lerp(Color.white, _highlightColor, 1f - Mathf.Abs(wrapper1.Image.rectTransform.anchoredPosition.x / _slideDistance));
						// Counts finished tweens; the wait below ends once every item has
						// completed.
						i++;
					}), wrapper.Image.gameObject));
				}

				yield return new WaitWhile(() => i < _imageTextPairs.Count);

				MoveFirstToLast();

				yield return new WaitForSeconds(1f);
			}
		}

		/// <summary>
		/// After a full step the first item has moved to the far left; it is placed at _spawnPoint
		/// and moved to the end of the list, which must not be empty.
		/// </summary>
		private void MoveFirstToLast()
		{
			var first = _imageTextPairs[0];
			first.Image.rectTransform.anchoredPosition = _spawnPoint.anchoredPosition;
			_imageTextPairs.RemoveAt(0);
			_imageTextPairs.Add(first);
		}

		#region Struct

		[Serializable]
		private struct ImageTextWrapper
		{
			public Image Image;
			public Text Text;
		}

		/// <summary>
		/// Holds a tween descriptor with its target object, both of which LeanTween.cancel needs in
		/// Close.
		/// </summary>
		private struct TweenInfo
		{
			public LTDescr LTDescr;
			public GameObject GameObject;

			#region Constructor

			public TweenInfo(LTDescr ltDescr, GameObject gObject)
			{
				LTDescr = ltDescr;
				GameObject = gObject;
			}

			#endregion
		}

		#endregion
	}
}
