/*
 * Plays a particle burst on demand. Fire starts a coroutine on CoroutineController that activates
 * the object, waits for ExplosionEvent, raises ExplosionFinished and then deactivates the object
 * again. Subclasses can override both Fire and ExplosionEvent.
 */
using System;
using System.Collections;
using Selbevex.Scripts.Controllers;
using UnityEngine;

namespace Selbevex.Scripts.Entities.Avatars.Components 
{
    public class Explosion : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem _particles;
        
        private float _radius;

        public event Action ExplosionFinished;

        public virtual void Fire(float radius)
        {
            _radius = radius;
            CoroutineController.Instance.StartCoroutine(ExplosionCoroutine());
        }

        private IEnumerator ExplosionCoroutine()
        {
            gameObject.SetActive(true);
            yield return CoroutineController.Instance.StartCoroutine(ExplosionEvent());
            ExplosionFinished?.Invoke();
            gameObject.SetActive(false);
        }

        protected virtual IEnumerator ExplosionEvent()
        {
            _particles.Play();
            // IsAlive(true) also counts child systems, so the wait lasts until every particle has
            // died.
            while (_particles.IsAlive(true))
            {
                yield return null;
            }
            
            _particles.Stop();
        }
    }
}
