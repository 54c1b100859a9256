using Selbevex.Scripts.Enums;
using UnityEngine;

namespace Selbevex.Scripts.DataContainers.CustomizationItems
{
    [CreateAssetMenu(menuName = ("Customization/Trail"))]
    public class TrailData : CustomizationItemData
    {
        [SerializeField] private TrailType _id;
        public GameObject Prefab;
        public bool IsAvailable = true; // false for trails only rockets use: the shop leaves them out

        public override int Id => (int)_id;
    }
}
