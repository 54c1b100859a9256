/*
 * Stores the player's progress as JSON in ObscuredPrefs under one key and reads it back. Load
 * returns a fresh object when nothing is stored, and Save writes the whole object, so callers save
 * after changing fields. Ship checks match built-in ships by type and online Custom ships by
 * SubId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Enums;

namespace Selbevex.Scripts.DataContainers
{
    // The player's saved state; a new player owns the first item of each kind and is at level 1 in every challenge.
    public class PlayerData
    {
        private const string PrefKey = "PlayerData";

        /// <summary>
        /// Replace makes loaded lists overwrite the field defaults instead of being appended to
        /// them, so a saved UnlockedShips does not gain a second default entry.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static event Action<bool> VipStateChanged;

        public bool IsAdsActive = true;
        public bool IsVip;
        public int Gold;
        public int BestScore;

        public ShipType ActiveShip;
        public int ActiveShipId;
        public TrailType ActiveTrail;
        public FuryType ActiveFury;
        public BackgroundType ActiveBackground;

        public List<ShipType> UnlockedShips = new List<ShipType> { default(ShipType) };
        public List<int> UnlockedOnlineShips = new List<int>();
        public List<TrailType> UnlockedTrails = new List<TrailType> { default(TrailType) };
        public List<FuryType> UnlockedFuryTypes = new List<FuryType> { default(FuryType) };
        public List<BackgroundType> UnlockedBackgrounds = new List<BackgroundType> { default(BackgroundType) };
        public List<int> NotificatedShips = new List<int>();

        public Dictionary<GameMode, int> ChallengeLevels =
            Enum.GetValues(typeof(GameMode)).Cast<GameMode>().ToDictionary(mode => mode, mode => 1);

        public static PlayerData Load()
        {
            string json = ObscuredPrefs.GetString(PrefKey);
            return string.IsNullOrEmpty(json)
                ? new PlayerData()
                : JsonConvert.DeserializeObject<PlayerData>(json, JsonSettings);
        }

        public void Save()
        {
            ObscuredPrefs.SetString(PrefKey, JsonConvert.SerializeObject(this, JsonSettings));
            ObscuredPrefs.Save();
        }

        /// <summary>
        /// The receipt and expiry go to IAPController's keys, outside this object's JSON.
        /// </summary>
        public void SetVipState(bool isVip, string receipt, long expireDate)
        {
            IsVip = isVip;
            ObscuredPrefs.SetString(IAPController.ReceiptPrefKey, receipt);
            ObscuredPrefs.SetString(IAPController.SubscriptionEndDatePrefKey, expireDate.ToString());
            Save();
            VipStateChanged?.Invoke(isVip);
        }

        public void SetAdsState(bool adsRemoved)
        {
            // Stored inverted: removing ads sets IsAdsActive to false.
            IsAdsActive = !adsRemoved;
            Save();
        }

        public bool HasSufficientFunds(Price price)
        {
            // Only gold is compared, and an equal amount counts as enough.
            return Gold >= price.Gold;
        }

        public bool IsShipUnlocked(ShipData ship)
        {
            // Custom ships are checked by SubId in the online list, all others by type.
            return (ShipType)ship.Id == ShipType.Custom
                ? UnlockedOnlineShips.Contains(ship.SubId)
                : UnlockedShips.Contains((ShipType)ship.Id);
        }

        public bool IsShipActive(ShipData ship)
        {
            // A Custom ship is active only when ActiveShipId also matches its SubId.
            return ActiveShip == (ShipType)ship.Id && (ActiveShip != ShipType.Custom || ActiveShipId == ship.SubId);
        }
    }
}
