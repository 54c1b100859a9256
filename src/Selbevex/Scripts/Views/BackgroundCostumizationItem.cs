/*
 * Background kind of shop item. _data.Id is cast to BackgroundType, so item ids must equal the
 * enum values: 0 Default, 1 Crimson, 2 Emerald.
 */
using System;
using Selbevex.Scripts.Enums;

namespace Selbevex.Scripts.Views
{
    public class BackgroundCostumizationItem : BaseCustomizationItem
    {
        public static event Action<BackgroundCostumizationItem> BackgroundEquipped;

        public override bool IsActive()
        {
            return _data.Id == (int)_player.ActiveBackground;
        }

        public override bool IsUnlocked()
        {
            return _player.UnlockedBackgrounds.Contains((BackgroundType)_data.Id);
        }

        protected override void Buy()
        {
            base.Buy();
            // The unlock is not saved here; the Save in EquipItem, called next, writes it.
            _player.UnlockedBackgrounds.Add((BackgroundType)_data.Id);
            EquipItem();
        }

        protected override void EquipItem()
        {
            _player.ActiveBackground = (BackgroundType)_data.Id;
            _player.Save();
            // The event fires before base.EquipItem updates this item's visuals.
            BackgroundEquipped?.Invoke(this);
            base.EquipItem();
        }
    }
}
