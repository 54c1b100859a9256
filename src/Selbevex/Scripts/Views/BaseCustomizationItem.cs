/*
 * Set must run before any other call, since IsActive and IsUnlocked read _data and _player, which
 * stay null until then. A click only raises the static Clicked event with the item. Select then
 * acts on it: a locked item tries a purchase, an owned but unequipped one is equipped, and an
 * equipped one is only highlighted. The kinds supply IsActive and IsUnlocked and extend Buy and
 * EquipItem.
 */
using System;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using UnityEngine;
using UnityEngine.UI;

namespace Selbevex.Scripts.Views
{
    // An item of the customization shop: shows whether it is owned, equipped, affordable or locked; clicked, it is
    // equipped when owned and bought (then equipped) when the gold suffices.
    public abstract class BaseCustomizationItem : MonoBehaviour
    {
        /// <summary>
        /// One static event shared by all items, so a listener tells the items apart by the
        /// argument.
        /// </summary>
        public static event Action<BaseCustomizationItem> Clicked;

        [SerializeField] protected Image _itemImage;
        [SerializeField] protected Text _remainingTimeText;
        [SerializeField] protected Image _circleImage;
        [SerializeField] protected Image _notificationGlowingCircleImage;
        [SerializeField] protected Image _notificationImage;
        [SerializeField] protected GameObject _upcomingPlaneContainer;
        [SerializeField] protected GameObject _highlight;
        [SerializeField] protected Button _itemButton;
        [SerializeField] protected Button _buyButton;
        [SerializeField] protected Sprite _upcomingCircleSprite;
        [SerializeField] protected Sprite _exclamationMarkSprite;
        [SerializeField] protected Sprite _lockSprite;
        [SerializeField] protected Sprite _circleSprite;
        [SerializeField] protected Sprite _notchedCircleSprite;

        [NonSerialized] public CustomizationItemData _data;
        [NonSerialized] public PlayerData _player;

        public abstract bool IsActive();

        public abstract bool IsUnlocked();

        protected virtual void Awake()
        {
            // The lambda captures this item, so each button reports its own item.
            _itemButton.onClick.AddListener(() => Clicked?.Invoke(this));
        }

        public virtual void Set(CustomizationItemData data, PlayerData player)
        {
            _data = data;
            _player = player;

            // Affordability is read once here; the lock and grey state do not follow later gold
            // changes until Set runs again.
            bool affordable = player.HasSufficientFunds(data.Price);
            _itemImage.sprite = data.Thumbnail;
            // Only locked items show a notification: an exclamation mark when affordable, a lock
            // when not.
            _notificationImage.gameObject.SetActive(!IsUnlocked());
            _notificationImage.sprite = affordable ? _exclamationMarkSprite : _lockSprite;
            _notificationGlowingCircleImage.gameObject.SetActive(false);
            _circleImage.sprite = IsActive() ? _notchedCircleSprite : _circleSprite;
            // An item is grey only when it is both locked and unaffordable.
            _circleImage.color = IsUnlocked() || affordable ? Color.white : Color.gray;
            _buyButton.gameObject.SetActive(false);
            ToggleHighlight(IsActive());
        }

        public virtual void Select()
        {
            ToggleHighlight(true);

            if (!IsUnlocked())
            {
                // When the gold is short, TryBuy returns false and only the highlight changes.
                TryBuy();
            }
            else if (!IsActive())
            {
                EquipItem();
            }
        }

        public virtual void Unselect()
        {
            // The circle is chosen again from IsActive, so an item no longer equipped loses its
            // notched circle here.
            _circleImage.sprite = IsActive() ? _notchedCircleSprite : _circleSprite;
            ToggleHighlight(false);
        }

        protected bool TryBuy()
        {
            // The whole price goes to HasSufficientFunds, but Buy subtracts only Price.Gold.
            if (!_player.HasSufficientFunds(_data.Price))
            {
                return false;
            }

            Buy();
            return true;
        }

        // Spends the price; the item kinds record what was bought and equip it.
        protected virtual void Buy()
        {
            Game.Instance.AddGold(-_data.Price.Gold);
        }

        // Called by the item kinds after they equipped the item and saved.
        protected virtual void EquipItem()
        {
            // Only this item changes; any previously equipped item keeps its notched circle until
            // its Unselect or Set runs.
            _notificationImage.gameObject.SetActive(false);
            _circleImage.sprite = _notchedCircleSprite;
            _circleImage.color = Color.white;
            ToggleHighlight(true);
        }

        protected void ToggleHighlight(bool on)
        {
            _highlight.SetActive(on);
        }
    }
}
