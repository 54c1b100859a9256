/*
 * Customization entry for a trail, where the item data's Id doubles as a TrailType value. Owned
 * and equipped state come from the player's UnlockedTrails and ActiveTrail. Buying unlocks the
 * trail and equips it at once. Equipping saves the player and raises TrailEquipped before the base
 * class handles the rest.
 */
using System;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Enums;
using System.Linq;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Views;
using UnityEngine;
using UnityEngine.UI;

public class TrailCustomizationItem : BaseCustomizationItem
{
	public static event Action<TrailCustomizationItem> TrailEquipped;
	
	public override bool IsActive()
	{
		return _data.Id == (int)_player.ActiveTrail;
	}

	public override bool IsUnlocked()
	{
		return _player.UnlockedTrails.Contains((TrailType)_data.Id);
	}

	/// <summary>
	/// The base purchase runs first, then the trail is added to UnlockedTrails, which EquipItem
	/// then saves.
	/// </summary>
	protected override void Buy()
	{
		base.Buy();
		_player.UnlockedTrails.Add((TrailType)_data.Id);
		EquipItem();
	}

	/// <summary>
	/// Sets and saves ActiveTrail before raising TrailEquipped, so listeners read the new trail.
	/// </summary>
	protected override void EquipItem()
	{
		_player.ActiveTrail = (TrailType)_data.Id;
		_player.Save();
		TrailEquipped?.Invoke(this);
		base.EquipItem();
	}
}
