/*
 * A fury-mode item whose data Id is read as a FuryType: it is active when that type is the
 * player's ActiveFury and unlocked when UnlockedFuryTypes contains it.
 */
using System;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Selbevex.Scripts.Views
{
	public class FuryModeCustomizationItem : BaseCustomizationItem
	{
		public static event Action<FuryModeCustomizationItem> FuryModeEquipped;

		public override bool IsActive()
		{
			return _data.Id == (int) _player.ActiveFury;
		}

		public override bool IsUnlocked()
		{
			return _player.UnlockedFuryTypes.Contains((FuryType) _data.Id);
		}
		
		/// <summary>
		/// Buying unlocks the type and equips it at once; equipping saves the player before raising
		/// FuryModeEquipped.
		/// </summary>
		protected override void Buy()
		{
			base.Buy();
			_player.UnlockedFuryTypes.Add((FuryType) _data.Id);
			EquipItem();
		}
		
		protected override void EquipItem()
		{
			_player.ActiveFury = (FuryType) _data.Id;
			_player.Save();
			if (FuryModeEquipped != null)
			{
				FuryModeEquipped(this);
			}
			base.EquipItem();
		}
	}
}
