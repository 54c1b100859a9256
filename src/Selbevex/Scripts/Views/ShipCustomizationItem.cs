/*
 * A ship entry in a customization list, extending BaseCustomizationItem with ship-specific
 * display, buy and equip behavior. Set picks one of three looks. An upcoming ship gets a days
 * countdown and a subscription prompt for non-VIP taps. A locked ship shows an exclamation or lock
 * by affordability and a full or notched circle by VIP state. An unlocked ship shows plainly.
 * Select equips unlocked ships, or any available ship for VIP players, calls TryBuy on locked
 * ships marked New, and otherwise raises ShowShipRequirements. Buying records the ship in the
 * player's unlocked lists and equips it, which saves the player and raises ShipEquipped.
 */
using System;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Enums;
using UnityEngine;

namespace Selbevex.Scripts.Views
{
    public class ShipCustomizationItem : BaseCustomizationItem
    {
        /// <summary>
        /// Static events, so each subscriber hears from every instance.
        /// </summary>
        public static event Action<ShipCustomizationItem> ShipEquipped;
        public static event Action<ShipCustomizationItem> ShowShipRequirements;

        /// <summary>
        /// Set's cast of the item data; Select and Unselect read availability from it.
        /// </summary>
        private ShipData shipData;

        public override void Set(CustomizationItemData data, PlayerData player)
        {
            shipData = data as ShipData;
            base.Set(data, player);

            _itemImage.color = Color.cyan;

            if (shipData != null && !shipData.IsAvailable())
            {
                _remainingTimeText.text = shipData.RemainingDays() + " DAYS";

                _circleImage.sprite = _upcomingCircleSprite;
                _circleImage.color = new Color32(255, 214, 0, 255);

                _upcomingPlaneContainer.SetActive(true);
                _itemImage.gameObject.SetActive(false);
                _notificationGlowingCircleImage.gameObject.SetActive(false);
                _notificationImage.gameObject.SetActive(false);

                // For an upcoming ship a tap opens the subscription popup, but only for non-VIP
                // players.
                _itemButton.onClick.AddListener(() =>
                {
                    if (!(bool)Game.Instance.PlayerData.IsVip)
                    {
                        Game.Instance.UIController.SubscriptionPopup.Open(false);
                    }
                });
            }
            else if (!IsUnlocked())
            {
                _upcomingPlaneContainer.SetActive(false);
                _itemImage.gameObject.SetActive(true);

                // Affordability picks the exclamation sprite and white tint, or the lock sprite
                // and gray tint.
                if (player.HasSufficientFunds(data.Price))
                {
                    _notificationImage.sprite = _exclamationMarkSprite;
                    _circleImage.color = Color.white;
                    _notificationGlowingCircleImage.color = Color.white;
                }
                else
                {
                    _notificationImage.sprite = _lockSprite;
                    _circleImage.color = Color.gray;
                    _notificationGlowingCircleImage.color = Color.gray;
                }

                // Player is vip so circle should have bigger radius
                if ((bool)player.IsVip)
                {
                    // For VIP players the circle turns white whatever the affordability branch
                    // chose.
                    _circleImage.color = Color.white;

                    _circleImage.sprite = _circleSprite;
                    _notificationGlowingCircleImage.gameObject.SetActive(false);
                }
                else
                {
                    _notificationGlowingCircleImage.gameObject.SetActive(true);
                    _circleImage.sprite = _notchedCircleSprite;
                }
            }
            else
            {
                _upcomingPlaneContainer.SetActive(false);
                _itemImage.gameObject.SetActive(true);
                _notificationGlowingCircleImage.gameObject.SetActive(false);
            }

            // The buy button ends up hidden in every branch.
            _buyButton.gameObject.SetActive(false);
        }

        public override bool IsActive()
        {
            return _player.IsShipActive(_data as ShipData);
        }

        public override bool IsUnlocked()
        {
            return _player.IsShipUnlocked(_data as ShipData);
        }

        protected override void Buy()
        {
            base.Buy();

            // Custom ships are recorded by SubId in UnlockedOnlineShips; every other type is
            // recorded by ShipType in UnlockedShips.
            ShipType shipType = (ShipType)_data.Id;

            if (shipType == ShipType.Custom)
            {
                _player.UnlockedOnlineShips.Add((_data as ShipData).SubId);
            }
            else
            {
                _player.UnlockedShips.Add(shipType);
            }

            EquipItem();
        }

        protected override void EquipItem()
        {
            // Type and SubId are both stored and saved before the event fires, so listeners see
            // the saved state.
            _player.ActiveShip = (ShipType)_data.Id;
            _player.ActiveShipId = (_data as ShipData).SubId;

            _player.Save();

            ShipEquipped?.Invoke(this);

            base.EquipItem();
        }

        public override void Select()
        {
            // A ship that is not yet available ignores selection and is not even highlighted.
            if (!shipData.IsAvailable())
            {
                return;
            }

            ToggleHighlight(true);

            // VIP players can equip ships without buying them, and an already active ship is left
            // alone.
            if (IsUnlocked() || (bool)_player.IsVip)
            {
                if (IsActive())
                    return;

                EquipItem();
            }
            else
            {
                if (_data.New)
                {
                    // The New flag is cleared only when the purchase succeeds, but the glow is
                    // hidden either way.
                    if (TryBuy())
                    {
                        _data.New = false;
                    }

                    _notificationGlowingCircleImage.gameObject.SetActive(false);
                }
                else
                {
                    ShowShipRequirements?.Invoke(this);
                    // Cyan glow marks the locked ship whose requirements are being shown; Unselect
                    // turns it back to gray.
                    _notificationGlowingCircleImage.color = Color.cyan;
                }
            }
        }

        public override void Unselect()
        {
            base.Unselect();

            _notificationGlowingCircleImage.color = Color.gray;

            if (shipData.IsAvailable())
            {
                if (!(bool)_player.IsVip)
                {
                    if (IsUnlocked())
                    {
                        // For an unlocked ship the notched circle marks the active one and the
                        // plain circle the rest; locked ships also get the notched circle.
                        _circleImage.sprite = IsActive() ? _notchedCircleSprite : _circleSprite;
                    }
                    else
                    {
                        _circleImage.sprite = _notchedCircleSprite;
                    }

                    _circleImage.color = IsUnlocked() ? Color.white : Color.gray;
                }
                else
                {
                    _circleImage.color = Color.white;
                }
            }
            else
            {
                // Upcoming ships get the same yellow upcoming circle that Set gives them.
                _circleImage.sprite = _upcomingCircleSprite;
                _circleImage.color = new Color32(255, 214, 0, 255);
            }
        }
    }
}
