/*
 * Fills the view with randomly scattered sprites for the player's active background and scrolls
 * them with parallax as the camera moves. ShowBackground runs at start and each time a background
 * item is equipped, destroying the previous sprites and spawning each layer's objects inside a
 * rectangle around the camera. LateUpdate shifts each sprite by part of the camera's movement and
 * wraps it back into that rectangle, but only while following is on through ToggleFollow.
 */
using System.Collections.Generic;
using Selbevex.Scripts.Views;
using UnityEngine;

namespace Selbevex.Scripts.Controllers
{
    public class BackgroundController : MonoBehaviour
    {
        /// <summary>
        /// Half the width and height of the camera-centered rectangle that sprites are placed and
        /// wrapped in.
        /// </summary>
        [SerializeField] private Vector2 _areaHalfSize = new Vector2(12f, 20f);

        /// <summary>
        /// Each spawned sprite's transform paired with the parallax scale of the layer it came
        /// from.
        /// </summary>
        private readonly List<(Transform Item, float ParallaxScale)> _layerObjects = new List<(Transform, float)>();
        private bool _follow;
        private Vector2 _lastCameraPosition;

        private Camera PlayerCamera => Game.Instance.GameSceneController.CameraController.PlayerCamera;

        private void Start()
        {
            BackgroundCostumizationItem.BackgroundEquipped += OnBackgroundEquipped;
            ShowBackground();
        }

        private void OnDestroy()
        {
            BackgroundCostumizationItem.BackgroundEquipped -= OnBackgroundEquipped;
        }

        public void ToggleFollow(bool follow)
        {
            _follow = follow;
            // Resetting here makes the next frame's delta count only camera movement after this
            // call.
            _lastCameraPosition = PlayerCamera.transform.position;
        }

        private void OnBackgroundEquipped(BackgroundCostumizationItem item)
        {
            ShowBackground();
        }

        private void ShowBackground()
        {
            foreach (var layerObject in _layerObjects)
            {
                Destroy(layerObject.Item.gameObject);
            }
            _layerObjects.Clear();

            // The indexer throws if no background has the player's active id.
            var data = AssetContainer.Instance.BackgroundPrefabs[Game.Instance.PlayerData.ActiveBackground];
            PlayerCamera.backgroundColor = data.BgColor;
            Vector2 center = PlayerCamera.transform.position;

            foreach (var layer in data.BgLayerObjects)
            {
                // The Count check skips layers with no prefabs, so the modulo below never divides
                // by zero; prefabs cycle, so ObjectQuantity 5 with 2 prefabs spawns prefabs 0, 1,
                // 0, 1, 0.
                for (int i = 0; i < layer.ObjectQuantity && layer.ObjectPrefabs.Count > 0; i++)
                {
                    SpriteRenderer sprite = Instantiate(layer.ObjectPrefabs[i % layer.ObjectPrefabs.Count], transform);
                    sprite.color = layer.LayerColor;
                    sprite.transform.position = center + new Vector2(Random.Range(-_areaHalfSize.x, _areaHalfSize.x),
                                                    Random.Range(-_areaHalfSize.y, _areaHalfSize.y));
                    _layerObjects.Add((sprite.transform, layer.ParallaxScale));
                }
            }
        }

        private void LateUpdate()
        {
            Vector2 cameraPosition = PlayerCamera.transform.position;
            Vector2 delta = cameraPosition - _lastCameraPosition;
            // Updated even while not following, so switching following on later causes no jump.
            _lastCameraPosition = cameraPosition;

            if (!_follow)
            {
                return;
            }

            foreach (var layerObject in _layerObjects)
            {
                // A layer moves across the screen at ParallaxScale of the camera's speed and wraps around its area.
                Vector2 offset = (Vector2) layerObject.Item.position + delta * (1f - layerObject.ParallaxScale) - cameraPosition;
                // Mathf.Repeat wraps each axis into [-half, half): with half x 12, offset.x 13
                // becomes Repeat(25, 24) - 12 = -11, so a sprite leaving on the right reappears on
                // the left. A scale of 0.25 with the camera moving 4 units shifts the sprite 3
                // world units, so it crosses the screen by 1.
                offset.x = Mathf.Repeat(offset.x + _areaHalfSize.x, _areaHalfSize.x * 2f) - _areaHalfSize.x;
                offset.y = Mathf.Repeat(offset.y + _areaHalfSize.y, _areaHalfSize.y * 2f) - _areaHalfSize.y;
                layerObject.Item.position = cameraPosition + offset;
            }
        }
    }
}
