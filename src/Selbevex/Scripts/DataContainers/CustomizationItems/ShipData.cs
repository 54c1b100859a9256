/*
 * Ship customization asset whose availability depends on AvailableTimestamp, a DateTime in
 * DateTime.ToBinary form compared against the current UTC time.
 */
using System;
using Selbevex.Scripts.Enums;
using UnityEngine;

namespace Selbevex.Scripts.DataContainers.CustomizationItems
{
    [CreateAssetMenu(menuName = ("Customization/Ship"))]
    public class ShipData : CustomizationItemData
    {
        [SerializeField] private ShipType _id;
        public int SubId;
        public long AvailableTimestamp;
        public GameObject Prefab;

        public override int Id => (int)_id;
        public bool IsAvailable() => DateTime.UtcNow > DateTime.FromBinary(AvailableTimestamp);

        /// <summary>
        /// Rounds the remaining days up, so 1.2 days gives 2. A time about half a day in the past
        /// gives 0.
        /// </summary>
        public int RemainingDays() => Mathf.CeilToInt((float)(DateTime.FromBinary(AvailableTimestamp) - DateTime.UtcNow).TotalDays);
    }
}
