/*
 * Gives pooled game objects a shared lifecycle with a timed immunity flag. Initialization runs on
 * the first enable only, and Update passes the frame delta to the overridable UpdateEntity.
 * ResetEntity and DeactivateEntity switch the object on or off and clear immunity. The immunity
 * timer runs on the shared CoroutineController rather than on this object, so it is stopped by
 * hand on reset, deactivation and destroy.
 */
namespace Selbevex.Scripts.Entities
{
    using UnityEngine;
    using Selbevex.Scripts.Controllers;
    using System.Collections;

    public class Entity : PanPlaneObject
    {
        #region Fields

        [SerializeField] protected Collider2D _collider;
        [SerializeField] protected float _immunityPeriod;
        private bool _immune;
        private Coroutine _immunityCoroutine;
        /// <summary>
        /// Set after the first enable, so re-enabling a pooled instance does not run
        /// InitializeEntity again.
        /// </summary>
        private bool _initialized;
        #endregion

        #region Properties
        public Collider2D Collider { get { return _collider; } }
        public bool Immune { get { return _immune; } }

        protected void Update()
        {
            UpdateEntity(Time.deltaTime);
        }

        #endregion

        #region Mono

        private void OnEnable() {
            if (!_initialized) {
                InitializeEntity();
                _initialized = true;
            }
        }

        protected override void OnDestroy ()
        {
            base.OnDestroy ();
            DeactivateEntity ();
        }

        #endregion

        #region Public

        public virtual void ResetEntity() {
            gameObject.SetActive(true);
            StopImmunityTimer ();
            ToggleImmunity (false);
            // A positive period makes a reset entity immune for that many seconds. Zero or a
            // negative value leaves it vulnerable at once.
            if (_immunityPeriod > 0) {
                StartImmunityTimer (_immunityPeriod);
            }
        }

        public virtual void InitializeEntity() { }

        protected virtual void UpdateEntity(float deltaTime) { }

        public virtual void DeactivateEntity ()
        {
            gameObject.SetActive (false);
            StopImmunityTimer ();
            ToggleImmunity (false);
        }

        protected virtual void ToggleImmunity(bool immune) {
            _immune = immune;
        }

        /// <summary>
        /// Any running timer is stopped first, so a second call restarts the countdown and an
        /// earlier timer cannot clear immunity early.
        /// </summary>
        public void StartImmunityTimer (float duration) {
            if(_immunityCoroutine != null) {
                CoroutineController.Instance.StopCoroutine(_immunityCoroutine); 
                _immunityCoroutine = null;
            }
            _immunityCoroutine = CoroutineController.Instance.StartCoroutine(ImmunityTimer(duration));
        }

        private void StopImmunityTimer () {
            if (_immunityCoroutine != null) {
                CoroutineController.Instance.StopCoroutine(_immunityCoroutine);
            }
            _immunityCoroutine = null;
        }

        /// <summary>
        /// Immunity turns on at once and turns off after the duration. Stopping the coroutine
        /// midway leaves the flag set, which is why callers also call ToggleImmunity(false).
        /// </summary>
        private IEnumerator ImmunityTimer (float duration) {
            ToggleImmunity(true);
            yield return new WaitForSeconds(duration);
            ToggleImmunity(false);
        }

        #endregion
    }
}
