/*
 * Base for customization assets, giving each a numeric Id, description, thumbnail, price and new
 * flag.
 */
using Selbevex.Scripts.Enums;
using UnityEngine;

namespace Selbevex.Scripts.DataContainers.CustomizationItems
{
    public abstract class CustomizationItemData : ScriptableObject
    {
        public abstract int Id { get; }
        public string Description;
        public Sprite Thumbnail;
        public Price Price;
        public bool New;
    }
}
