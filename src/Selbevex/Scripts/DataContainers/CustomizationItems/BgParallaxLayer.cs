using System.Collections.Generic;
using UnityEngine;

namespace Selbevex.Scripts.DataContainers.CustomizationItems
{
    [CreateAssetMenu(menuName = ("Customization/BackgroundLayer"))]
    public class BgParallaxLayer : ScriptableObject
    {
        public List<SpriteRenderer> ObjectPrefabs; 
        public Color LayerColor;
        public float ParallaxScale; //Speed of movement of this layer
        public int ObjectQuantity; //number of objects on screen for certain layer, from close to far position
    }
}
