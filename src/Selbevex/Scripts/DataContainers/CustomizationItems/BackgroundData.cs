/*
 * Background customization item: its Id is cast from a BackgroundType value, and it adds parallax
 * layer assets and a base colour.
 */
using System.Collections.Generic;
using Selbevex.Scripts.Enums;
using UnityEngine;

namespace Selbevex.Scripts.DataContainers.CustomizationItems
{
    [CreateAssetMenu(menuName = ("Customization/Background"))]
    public class BackgroundData : CustomizationItemData
    {
        [SerializeField] private BackgroundType _id;
        public List <BgParallaxLayer> BgLayerObjects;
        public Color BgColor;

        public override int Id => (int)_id;
    }
}
