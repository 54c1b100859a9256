/*
 * Holds one trail and one explosion as children of its object and replaces each when a new one is
 * set. A set explosion stays inactive, and its finish is relayed through the avatar's
 * ExplosionFinished event. FireExplosion needs SetExplosion to have been called first, since it
 * uses _explosion directly.
 */
using System;
using Selbevex.Scripts.Entities.Avatars.Components;
using UnityEngine;

namespace Selbevex.Scripts.Entities.Avatars
{
    // What a flying entity looks like: its sprite, the trail it leaves and the explosion it ends in.
    public class Avatar : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;

        private Trail _trail;
        private Explosion _explosion;

        public event Action ExplosionFinished;

        public Trail Trail => _trail;

        public Color CurrentColor => _renderer.color;

        public void SetTrail(Trail trail)
        {
            // Setting the same trail again keeps it; a different one destroys the old trail's
            // object.
            if (_trail != null && _trail != trail)
            {
                Destroy(_trail.gameObject);
            }

            _trail = trail;
            // Parented without keeping its world position, then zeroed so it sits at the avatar's
            // origin.
            trail.transform.SetParent(transform, false);
            trail.transform.localPosition = Vector3.zero;
        }

        public void SetExplosion(Explosion explosion)
        {
            if (_explosion != null)
            {
                // Unsubscribing before destroying keeps the old explosion from raising this
                // avatar's event.
                _explosion.ExplosionFinished -= OnExplosionFinished;
                Destroy(_explosion.gameObject);
            }

            _explosion = explosion;
            explosion.transform.SetParent(transform, false);
            explosion.transform.localPosition = Vector3.zero;
            // Kept inactive until it is used.
            explosion.gameObject.SetActive(false);
            explosion.ExplosionFinished += OnExplosionFinished;
        }

        public void FireExplosion(float radius)
        {
            _explosion.Fire(radius);
        }

        public void SetColor(Color color)
        {
            _renderer.color = color;
        }

        public void SetAlpha(float alpha)
        {
            // Color is a struct, so it is copied, changed and assigned back.
            Color color = _renderer.color;
            color.a = alpha;
            _renderer.color = color;
        }

        public void ToggleRenderer(bool on)
        {
            _renderer.enabled = on;
        }

        public void ToggleTrail(bool on)
        {
            // Without a trail the call does nothing.
            if (_trail == null)
            {
                return;
            }

            if (on)
            {
                _trail.OpenTrail();
            }
            else
            {
                _trail.StopTrail();
            }
        }

        private void OnExplosionFinished()
        {
            ExplosionFinished?.Invoke();
        }
    }
}
