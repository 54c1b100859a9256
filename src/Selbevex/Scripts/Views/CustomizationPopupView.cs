/*
 * Builds a customization screen with four horizontal scroll lists (ships, backgrounds, trails and
 * fury modes) and fills them from the asset container and the player's data when the opening
 * animation runs. Items report clicks and equips through static events. The view keeps one
 * selected item across all four lists and one equipped item per list, and unselects the previous
 * item when another takes its place. Init must run before any handler fires. CleanUp is passed to
 * the view change on back; it destroys the items and removes every subscription that Init made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using UnityEngine;
using UnityEngine.UI;
using Views;

namespace Selbevex.Scripts.Views
{
	public class CustomizationPopupView : BaseView
	{
		[SerializeField] private ScrollRect    _shipScrollView;
		[SerializeField] private ScrollRect    _backgroundScrollView;
		[SerializeField] private ScrollRect    _trailScrollView;
		[SerializeField] private ScrollRect    _furyScrollView;
		[SerializeField] private GameObject    _BaseCustomizationItemPrefab;
		[SerializeField] private GameObject    _shipCustomizationItemPrefab;
		[SerializeField] private GameObject    _trailCustomizationItemPrefab;
		[SerializeField] private GameObject    _backgroundCustomizationItemPrefab;
		[SerializeField] private GameObject    _furyCustomizationItemPrefab;
		[SerializeField] private Button        _infoPopupButton;
		[SerializeField] private Text          _infoText;

		private List<ShipCustomizationItem>          _ships;
		private List<BackgroundCostumizationItem>    _backgrounds;
		private List<TrailCustomizationItem>         _trails;
		private List<FuryModeCustomizationItem>      _furyModes;
		
		/// <summary>
		/// Last accepted click in any of the four lists; null until the first one.
		/// </summary>
		private BaseCustomizationItem       _selectedItem;
		/// <summary>
		/// Equipped item per list: first taken from the item that reports IsActive during
		/// population, then replaced by the equip handlers.
		/// </summary>
		private ShipCustomizationItem       _equippedShip;
		private TrailCustomizationItem      _equippedTrail;
		private BackgroundCostumizationItem _equippedBackground;
		private FuryModeCustomizationItem   _equippedFuryMode;

		private void OnEnable()
		{
		}

		private void OnDisable()
		{
		}

		/// <summary>
		/// Creates fresh item lists, so calling it again without CleanUp in between would stack a
		/// second set of item objects and a second subscription on each static event.
		/// </summary>
		public void Init()
		{
			_ships = new List<ShipCustomizationItem>();
			_backgrounds = new List<BackgroundCostumizationItem>();
			_trails = new List<TrailCustomizationItem>();
			_furyModes = new List<FuryModeCustomizationItem>();
			// Each source collection is copied into a new list, so the sorting in the populate
			// methods reorders only the copy and not the asset container.
			PopulateShips(new List<ShipData>(AssetContainer.Instance.AllShipPrefabs));
			PopulateBackgrounds(new List<BackgroundData>(AssetContainer.Instance.BackgroundPrefabs.Values));
			PopulateTrails(new List<TrailData>(AssetContainer.Instance.TrailPrefabs.Values));
			PopulateFuryModes(new List<FuryData>(AssetContainer.Instance.FuryDatas.Values));

			// The events are static, so these handlers stay attached after the view is gone until
			// CleanUp removes them.
			BaseCustomizationItem.Clicked += ItemOnClicked;
			ShipCustomizationItem.ShipEquipped += ShipOnEquipped;
			ShipCustomizationItem.ShowShipRequirements += OnShowRequirementsCalled;
			TrailCustomizationItem.TrailEquipped += TrailOnEquipped;
			BackgroundCostumizationItem.BackgroundEquipped += BackgroundOnEquipped;
			FuryModeCustomizationItem.FuryModeEquipped += FuryModeOnEquipped;

			_infoPopupButton.onClick.AddListener(ToggleInfoPopup);
			// The info button starts hidden and appears only when a ship item raises
			// ShowShipRequirements.
			_infoPopupButton.gameObject.SetActive(false);

			_selectedItem = null;
			// Layout is rebuilt at once so the newly instantiated items have sizes before each
			// content is scrolled back to its left edge; the vertical position is kept.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_shipScrollView.content);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_backgroundScrollView.content);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_trailScrollView.content);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_furyScrollView.content);
			_shipScrollView.content.anchoredPosition = new Vector2(0, _shipScrollView.content.anchoredPosition.y);
			_backgroundScrollView.content.anchoredPosition = new Vector2(0, _backgroundScrollView.content.anchoredPosition.y);
			_trailScrollView.content.anchoredPosition = new Vector2(0, _trailScrollView.content.anchoredPosition.y);
			_furyScrollView.content.anchoredPosition = new Vector2(0, _furyScrollView.content.anchoredPosition.y);
		}

		private void PopulateShips(List<ShipData> ships)
		{
			// Newest timestamp first, ties by ascending Id: timestamps 200, 100, 100 with Ids 5,
			// 3, 1 come out as (200,5), (100,1), (100,3).
			ships = ships.OrderByDescending(ship => ship.AvailableTimestamp).ThenBy(ship => ship.Id).ToList();
			foreach (var ship in ships)
			{
				// The flag is cleared first and set again only for VIP players, or when the player
				// can afford the ship and hasn't unlocked it; it is decided before Set is called.
				ship.New = false;
				GameObject        shipObj  = Instantiate(_shipCustomizationItemPrefab, _shipScrollView.content);
				ShipCustomizationItem shipItem = shipObj.GetComponent<ShipCustomizationItem>();

				if (Game.Instance.PlayerData.IsVip ||
				    (Game.Instance.PlayerData.HasSufficientFunds(ship.Price) &&
				     !Game.Instance.PlayerData.IsShipUnlocked(ship)))
				{
					ship.New = true;
				}
				shipItem.Set(ship, Game.Instance.PlayerData);
				_ships.Add(shipItem);
				// The item that reports active is taken as equipped; if several do, the last one
				// in sorted order wins.
				if (shipItem.IsActive())
				{
					_equippedShip = shipItem;
				}
			}
		}

		private void PopulateBackgrounds(List<BackgroundData> backgrounds)
		{
			// Cheapest first by gold price; List.Sort is not stable, so items of equal price may
			// come out in any order.
			backgrounds.Sort((x, y) => x.Price.Gold.CompareTo(y.Price.Gold));

			foreach (BackgroundData background in backgrounds)
			{
				GameObject                    backgroundObj  = Instantiate(_backgroundCustomizationItemPrefab, _backgroundScrollView.content);
				BackgroundCostumizationItem   backgroundItem = backgroundObj.GetComponent<BackgroundCostumizationItem>();
				backgroundItem.Set(background, Game.Instance.PlayerData);
				_backgrounds.Add(backgroundItem);
				if (backgroundItem.IsActive())
				{
					_equippedBackground = backgroundItem;
				}
			}
		}

		private void PopulateTrails(List<TrailData> trails)
		{
			trails.Sort((x, y) => x.Price.Gold.CompareTo(y.Price.Gold));

			foreach (TrailData trail in trails)
			{
				// Unavailable trails get no item object at all, unlike ships, which are all listed
				// and filtered only on click.
				if (trail.IsAvailable)
				{
					GameObject                 trailObj      = Instantiate(_trailCustomizationItemPrefab, _trailScrollView.content);
					TrailCustomizationItem trailItem = trailObj.GetComponent<TrailCustomizationItem>();
					trailItem.Set(trail, Game.Instance.PlayerData);
					_trails.Add(trailItem);
					if (trailItem.IsActive())
					{
						_equippedTrail = trailItem;
					}
				}
			}
		}

		private void PopulateFuryModes(List<FuryData> furyDatas)
		{
			furyDatas.Sort((x, y) => x.Price.Gold.CompareTo(y.Price.Gold));
			
			foreach (var data in furyDatas)
			{
				var furyObj = Instantiate(_furyCustomizationItemPrefab, _furyScrollView.content);
				var item = furyObj.GetComponent<FuryModeCustomizationItem>();
				item.Set(data, Game.Instance.PlayerData);
				_furyModes.Add(item);
				if (item.IsActive())
				{
					_equippedFuryMode = item;
				}
			}
		}

		/// <summary>
		/// Destroys every item object, empties the lists and undoes each subscription from Init, so
		/// a later Init starts from nothing.
		/// </summary>
		private void CleanUp()
		{
			for (int i = 0; i < _ships.Count; i++)
			{
				Destroy(_ships[i].gameObject);
			}

			for (int i = 0; i < _backgrounds.Count; i++)
			{
				Destroy(_backgrounds[i].gameObject);
			}

			for (int i = 0; i < _trails.Count; i++)
			{
				Destroy(_trails[i].gameObject);
			}

			for (int i = 0; i < _furyModes.Count; i++)
			{
				Destroy(_furyModes[i].gameObject);
			}

			_ships.Clear();
			_backgrounds.Clear();
			_trails.Clear();
			_furyModes.Clear();

			BaseCustomizationItem.Clicked -= ItemOnClicked;
			ShipCustomizationItem.ShipEquipped -= ShipOnEquipped;
			ShipCustomizationItem.ShowShipRequirements -= OnShowRequirementsCalled;
			TrailCustomizationItem.TrailEquipped -= TrailOnEquipped;
			BackgroundCostumizationItem.BackgroundEquipped -= BackgroundOnEquipped;
			FuryModeCustomizationItem.FuryModeEquipped -= FuryModeOnEquipped;
			_infoPopupButton.onClick.RemoveListener(ToggleInfoPopup);
		}

		private void ItemOnClicked(BaseCustomizationItem baseCustomizationItem)
		{
			// Only ship data is checked for availability: a click on an unavailable ship is
			// dropped with nothing changed, and other item kinds are always accepted.
			ShipData shipData = baseCustomizationItem._data as ShipData;

			if (shipData != null)
			{
				if (shipData.IsAvailable() == false)
				{
					return;
				}
			}

			_infoPopupButton.gameObject.SetActive(false);

			baseCustomizationItem.Select();

			// The previous item is unselected only when it holds different data, so clicking the
			// same item twice leaves it selected.
			if (_selectedItem != null && _selectedItem._data != baseCustomizationItem._data)
			{
				_selectedItem.Unselect();
			}

			_selectedItem = baseCustomizationItem;
		}

		/// <summary>
		/// Unselects the ship that was equipped before, so the earlier choice loses its mark; the
		/// trail, background and fury handlers below do the same for their lists.
		/// </summary>
		private void ShipOnEquipped(ShipCustomizationItem item)
		{
			if (_equippedShip != null)
			{
				_equippedShip.Unselect();
			}

			_equippedShip = item;
		}

		private void TrailOnEquipped(TrailCustomizationItem item)
		{
			if (_equippedTrail != null)
			{
				_equippedTrail.Unselect();
			}

			_equippedTrail = item;
		}

		private void BackgroundOnEquipped(BackgroundCostumizationItem item)
		{
			if (_equippedBackground != null)
			{
				_equippedBackground.Unselect();
			}

			_equippedBackground = item;
		}
		
		private void FuryModeOnEquipped(FuryModeCustomizationItem item)
		{
			if (_equippedFuryMode != null)
			{
				_equippedFuryMode.Unselect();
			}

			_equippedFuryMode = item;
		}

		/// <summary>
		/// Raised by ship items; shows the info button with the item's description as its text.
		/// </summary>
		private void OnShowRequirementsCalled(BaseCustomizationItem item)
		{
			_infoPopupButton.gameObject.SetActive(true);
			_infoText.text = item._data.Description;
		}

		/// <summary>
		/// Flips the info button's visibility; since it is clicked through that same button, a
		/// click hides it.
		/// </summary>
		private void ToggleInfoPopup()
		{
			if (_infoPopupButton.gameObject.activeSelf)
			{
				_infoPopupButton.gameObject.SetActive(false);
			}
			else
			{
				_infoPopupButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// CleanUp is handed to the view change as a callback, so the items are destroyed and the
		/// events detached as the screen is left.
		/// </summary>
		public void OnBackButtonClicked()
		{
			Game.Instance.UIController.ChangeView(ContentType.MainMenu, null, CleanUp);
		}
		
		protected override IEnumerator OpeningCoroutine()
		{
			float timer = 0;
			
			// Waits at most about five seconds for online assets behind a wait overlay, then
			// builds the lists whether or not the assets became ready.
			if (!AssetContainer.Instance.OnlineAssetsReady)
			{
				Game.Instance.UIController.ToggleOverlay(ContentType.PleaseWait, true);
				while (timer < 5 && !AssetContainer.Instance.OnlineAssetsReady)
				{
					yield return null;
					timer += Time.deltaTime;
				}

				Game.Instance.UIController.ToggleOverlay(ContentType.PleaseWait, false);
			}
			
			Init();
			
			// Headers start 300 units above their place and content one canvas width to the right,
			// then slide back over 0.3 seconds.
			float headerOffset = 300f;
			float contentOffset = Game.Instance.UIController.Canvas.GetComponent<RectTransform>().sizeDelta.x;
			float duration = 0.3f;
			timer = 0f;
			
			Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
			Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();
			// Add throws if the same RectTransform appears twice across HeaderItems and Content.
			foreach (RectTransform headerItem in HeaderItems)
			{
				Vector2 pos = headerItem.anchoredPosition;
				targetPositions.Add(headerItem, pos);
				pos.y += headerOffset;
				initialPositions.Add(headerItem, pos);
				headerItem.anchoredPosition = pos;
			}
			foreach (RectTransform contentItem in Content)
			{
				Vector2 pos = contentItem.anchoredPosition;
				targetPositions.Add(contentItem, pos);
				pos.x += contentOffset;
				initialPositions.Add(contentItem, pos);
				contentItem.anchoredPosition = pos;
			}

			while (timer < duration)
			{
				float t = timer / duration;
				// Sine ease-out: halfway through, at 0.15 seconds, t = sin(π/4) ≈ 0.71, so items
				// have covered about 71% of the distance.
				t = Mathf.Sin(t * Mathf.PI * 0.5f);
				
				foreach (RectTransform item in initialPositions.Keys)
				{
					item.anchoredPosition = Vector3.Lerp(initialPositions[item], targetPositions[item], t);
				}

				yield return null;
				timer += Time.deltaTime;
			}
			
			// The loop stops once timer reaches duration, usually before t hits 1, so each item is
			// set exactly on its target here.
			foreach (RectTransform item in initialPositions.Keys)
			{
				item.anchoredPosition = targetPositions[item];
			}
		}

		/// <summary>
		/// Records the current positions as targets and moves the items to the same offsets as the
		/// opening. It then lerps from the targets toward those offsets over 0.3 seconds with the
		/// same easing. The last loop puts every item back on its recorded position.
		/// </summary>
		protected override IEnumerator ClosingCoroutine()
		{
			float headerOffset = 300f;   
			float contentOffset = Game.Instance.UIController.Canvas.GetComponent<RectTransform>().sizeDelta.x;
			float duration = 0.3f;
			float timer = 0f;
			
			Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
			Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();
			foreach (RectTransform headerItem in HeaderItems)
			{
				Vector2 pos = headerItem.anchoredPosition;
				targetPositions.Add(headerItem, pos);
				pos.y += headerOffset;
				initialPositions.Add(headerItem, pos);
				headerItem.anchoredPosition = pos;
			}
			foreach (RectTransform contentItem in Content)
			{
				Vector2 pos = contentItem.anchoredPosition;
				targetPositions.Add(contentItem, pos);
				pos.x += contentOffset;
				initialPositions.Add(contentItem, pos);
				contentItem.anchoredPosition = pos;
			}

			while (timer < duration)
			{
				float t = timer / duration;
				t = Mathf.Sin(t * Mathf.PI * 0.5f);
				
				foreach (RectTransform item in initialPositions.Keys)
				{
					item.anchoredPosition = Vector3.Lerp(targetPositions[item], initialPositions[item], t);
				}

				yield return null;
				timer += Time.deltaTime;
			}
			
			foreach (RectTransform item in initialPositions.Keys)
			{
				item.anchoredPosition = targetPositions[item];
			}
		}
	}
}
