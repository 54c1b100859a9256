/*
 * Fury mode customization asset holding a set of colours for the background layers, enemy cannons,
 * ship, trail, rockets, border and vignette. The colours are set on the asset and exposed as
 * read-only properties. Its Id is the cast FuryType value. An instance of it is passed to
 * FuryModeActivated handlers.
 */
using Selbevex.Scripts.Enums;
using UnityEngine;

namespace Selbevex.Scripts.DataContainers.CustomizationItems
{
    [CreateAssetMenu(menuName = ("Customization/FuryMode"))]
    public class FuryData : CustomizationItemData
    {
        [SerializeField] private FuryType _id;
        [SerializeField] private Color _backgroundColor;
        [SerializeField] private Color _backgroundFrontItemColor;
        [SerializeField] private Color _backgroundMiddleItemColor;
        [SerializeField] private Color _backgroundBackItemColor;
        [SerializeField] private Color _enemyCannonColor;
        [SerializeField] private Color _shipColor;

        [SerializeField] private Color _trailColor;
        [SerializeField] private Color _rocketColor;
        [SerializeField] private Color _borderColor;
        [SerializeField] private Color _vignetteColor;

        public override int Id => (int)_id;
        public Color BackgroundColor => _backgroundColor;
        public Color BackgroundFrontItemColor => _backgroundFrontItemColor;
        public Color BackgroundMiddleItemColor => _backgroundMiddleItemColor;
        public Color BackgroundBackItemColor => _backgroundBackItemColor;
        public Color EnemyCannonColor => _enemyCannonColor;
        public Color ShipColor => _shipColor;
        public Color TrailColor => _trailColor;
        public Color RocketColor => _rocketColor;

        public Color BorderColor => _borderColor;
        public Color VignetteColor => _vignetteColor;
    }
}
