/*
 * A homing projectile that steers toward a target transform, or straight ahead without one, and
 * slows as it gets close. It counts down its lifespan, flickers in the last 3 seconds, and
 * explodes when it expires or touches certain layers. Explosions spread to nearby rockets on the
 * FurySpawn layer. Static events report expiry, explosion, rocket collisions and deactivation for
 * every instance, and ResetEntity restores state and stats so an instance can fly again.
 */
using System;
using System.Collections;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Enums;
using Selbevex.Scripts.Interfaces;
using UnityEngine;
using Random = System.Random;

namespace Selbevex.Scripts.Entities
{
    public class Rocket : FlyingEntity, IFuryModeHandler
    {
        private const float WarningDuration = 3f;

        /// <summary>
        /// These events are static, so one subscription receives every rocket's events.
        /// </summary>
        public static event Action<Rocket, Vector2> Expired;
        public static event Action<Rocket, Vector2, int> Exploded;
        public static event Action<Rocket> CollidedWithRocket;
        public static event Action<Rocket> Deactivated;

        [SerializeField] public float ArrivalSpeed;

        [SerializeField] private Transform _targetTransform;
        [SerializeField] private float _lifespan;
        [SerializeField] private float _blastRadius;
        [SerializeField] private int _explosionType;
        [SerializeField] private TrailType _trailType;

        [SerializeField] private AnimationCurve _warningFlicker;

        protected float _remainingLifespan;

        private Coroutine _warningCoroutine;
        private bool _exploding;
        private Color _defaultColor;
        /// <summary>
        /// Once set, UpdateEntity stops steering, counting down and rotating this rocket.
        /// </summary>
        protected bool _expired;
        public Transform Target => _targetTransform;

        public virtual int Score => 10;
        public bool Exploding => _exploding;

        /// <summary>
        /// _defaultColor is captured before any fury tint, so fury exit can restore it.
        /// </summary>
        public override void InitializeEntity()
        {
            base.InitializeEntity();

            _avatar.SetExplosion(AssetContainer.Instance.CreateExplosion(_explosionType));
            _avatar.SetTrail(AssetContainer.Instance.CreateTrail(_trailType));

            _defaultColor = _avatar.CurrentColor;
            if (Scripts.Controllers.Game.Instance.GameSceneController.FuryMode)
            {
                _avatar.SetColor(AssetContainer.Instance.FuryDatas[Scripts.Controllers.Game.Instance.PlayerData.ActiveFury].RocketColor);
            }
            else
            {
                _avatar.SetColor(_defaultColor);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The FurySpawn layer raises CollidedWithRocket before exploding, while layer 19
            // explodes without that event; both start at depth 0.
            if (other.gameObject.layer == (int)GameLayersEnum.FurySpawn)
            {
                CollidedWithRocket?.Invoke(this);
                Explode(0);
            }
            else if (other.gameObject.layer == 19)
            {
                Explode(0);
            }
        }

        public void SetTarget(Transform t)
        {
            _targetTransform = t;
        }

        /// <summary>
        /// changeDirection aims at the entity with a random spread of ±15 degrees. headingOverride
        /// then wins over it, and _heading always takes the final up vector.
        /// </summary>
        public void SetTarget(FlyingEntity e, bool changeDirection = false, Vector3? headingOverride = null)
        {
            SetTarget(e.transform);
            if (changeDirection)
            {
                var angle = Vector2.SignedAngle(Vector2.up, (Vector2) e.transform.position - (Vector2) transform.position);
                transform.up = Quaternion.AngleAxis(angle + UnityEngine.Random.Range(-15f, 15f), Vector3.forward) * Vector2.up;
            }

            if (headingOverride.HasValue)
            {
                transform.up = headingOverride.Value;
            }

            _heading = transform.up;
        }

        /// <summary>
        /// Clears the heading and target, refills the lifespan, stops the flicker, restores
        /// visibility and the collider, and reloads stats last.
        /// </summary>
        public override void ResetEntity()
        {
            base.ResetEntity();
            _heading = null;
            _remainingLifespan = _lifespan;
            _expired = false;
            _targetTransform = null;
            if (_warningCoroutine != null)
            {
                CoroutineController.Instance.StopCoroutine(_warningCoroutine);
                _warningCoroutine = null;
            }

            _exploding = false;
            Avatar.SetAlpha(1f);
            _collider.enabled = true;
            _avatar.ToggleRenderer(true);
            _avatar.Trail.OpenTrail();
            ResetStats(Scripts.Controllers.Game.Instance.GameSceneController.ProjectileController);
        }

        protected virtual void ResetStats(ProjectileController controller)
        {
            InitialSpeed = controller.RegularRocketTopSpeed;
            Acceleration = controller.RegularRocketAcceleration;
            ArrivalSpeed = controller.RegularRocketArrivalSpeed;
            ManeuverAbility = controller.RegularRocketManeuverAbility;
            SpeedCap = controller.RegularRocketSpeedCap;
        }

        public override void DeactivateEntity()
        {
            base.DeactivateEntity();
            if (_warningCoroutine != null)
            {
                CoroutineController.Instance.StopCoroutine(_warningCoroutine);
                _warningCoroutine = null;
            }

            if (Deactivated != null)
            {
                Deactivated(this);
            }
        }

        protected override void UpdateEntity(float deltaTime)
        {
            base.UpdateEntity(deltaTime);

            if (!_expired)
            {
                var arrivalDistanceCap = 5;
                if (_targetTransform != null)
                {
                    // This vector is not normalized; its length is the distance to the target.
                    _targetDirection = _targetTransform.position - transform.position;
                    if (ArrivalSpeed >= 0f)
                    {
                        var distanceBetweenTarget =
                            Vector2.Distance(_targetTransform.position, transform.position);
                        // Speed blends from ArrivalSpeed up to InitialSpeed over the last 5 units.
                        // Example: ArrivalSpeed 2, InitialSpeed 10 and a distance of 2.5 give 6,
                        // and 5 or more gives 10. A negative ArrivalSpeed skips the slowdown.
                        _actualSpeed = Mathf.Lerp(ArrivalSpeed, InitialSpeed, distanceBetweenTarget / arrivalDistanceCap);
                    }
                }
                else
                {
                    _targetDirection = transform.up;
                }

                _remainingLifespan -= deltaTime;

                // The flicker starts only once, when fewer than 3 s remain.
                if (_remainingLifespan < WarningDuration && _warningCoroutine == null)
                {
                    _warningCoroutine = CoroutineController.Instance.StartCoroutine(WarningCoroutine());
                }

                if (_remainingLifespan <= 0f)
                {
                    Expire();
                }

                if (_heading.HasValue)
                {
                    transform.up = _heading.Value;
                }
            }
        }

        /// <summary>
        /// Runs until stopped. Curve time advances two units per second, and PingPong makes the
        /// curve bounce back past its last key.
        /// </summary>
        private IEnumerator WarningCoroutine()
        {
            var curve = _warningFlicker;
            curve.postWrapMode = WrapMode.PingPong;
            var duration = .5f;
            float timeCounter = 0;
            while (true)
            {
                var t = curve.Evaluate(timeCounter / duration);
                Avatar.SetAlpha(t);
                timeCounter += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Explodes first, then stops the flicker, marks the rocket expired and reports where it
        /// was.
        /// </summary>
        private void Expire()
        {
            Explode(0);
            if (_warningCoroutine != null)
            {
                CoroutineController.Instance.StopCoroutine(_warningCoroutine);
                _warningCoroutine = null;
            }

            _expired = true;
            Expired?.Invoke(this, transform.position);
        }

        /// <summary>
        /// The _exploding guard turns repeat calls into no-ops, so chains end even when rockets are
        /// inside each other's blast radius. Rocket colliders within _blastRadius are gathered
        /// before this rocket's collider is disabled. A non-negative depth grows by one per step
        /// (0, 1, 2) and a negative depth is passed on unchanged. Deactivation waits for the
        /// explosion effect to finish.
        /// </summary>
        public void Explode(int depth)
        {
            if (_exploding)
                return;

            var position = transform.position;
            _exploding = true;
            var explodables = Physics2D.OverlapCircleAll(position, _blastRadius, 1 << (int)GameLayersEnum.FurySpawn);
            _mobile = false;
            _collider.enabled = false;
            _avatar.ToggleRenderer(false);
            // The collider must be a CircleCollider2D; its radius times 15 sizes the effect.
            _avatar.FireExplosion(((CircleCollider2D) _collider).radius * 15f);
            _avatar.ExplosionFinished += OnExplosionFinished;
            Exploded?.Invoke(this, position, depth);
            foreach (var e in explodables)
            {
                var rocket = e.GetComponent<Rocket>();
                if (rocket)
                {
                    rocket.Explode(depth >= 0 ? depth + 1 : depth);
                }
            }
        }

        /// <summary>
        /// Unhooks itself so the handler does not pile up when the rocket is reused.
        /// </summary>
        private void OnExplosionFinished()
        {
            _avatar.ExplosionFinished -= OnExplosionFinished;
            DeactivateEntity();
        }

        public void OnFuryModeEnter(FuryData furyData)
        {
            _avatar.SetColor(furyData.RocketColor);
        }

        /// <summary>
        /// Restores the color captured in InitializeEntity.
        /// </summary>
        public void OnFuryModeExit(int rocketExplosionCount)
        {
            _avatar.SetColor(_defaultColor);
        }
    }
}
