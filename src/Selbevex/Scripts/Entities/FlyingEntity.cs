/*
 * Moves an entity along a heading that turns gradually toward a target direction, while its speed
 * ramps by Acceleration up to SpeedCap. Each frame UpdateEntity moves the position, rotates the
 * heading and lines the avatar's trail particles up with it. Nothing moves until a heading has
 * been assigned and ResetSpeed has set _mobile. SetAvatar swaps the visual child and keeps its
 * rotation and trail.
 */
namespace Selbevex.Scripts.Entities
{
    using UnityEngine;
    using Selbevex.Scripts.Entities.Avatars;
    using Selbevex.Scripts.Entities.Avatars.Components;

    public class FlyingEntity : Entity
    {
        #region Fields

        [SerializeField] public float InitialSpeed;
        [SerializeField] public float SpeedCap;
        [SerializeField] public float ManeuverAbility;
        [SerializeField] public float Acceleration;

        [SerializeField] protected float _maxRotationSpeed;
        [SerializeField] protected Avatar _avatar;

        #endregion

        #region Properties

        protected Vector2 _targetDirection;
        /// <summary>
        /// Null until assigned. While it is null, UpdateEntity does nothing and Heading reports
        /// Vector2.zero.
        /// </summary>
        protected Vector2? _heading;

        protected float _actualSpeed;
        public float ActualSpeed { get { return _actualSpeed; } }

        public Avatar Avatar { get { return _avatar; } }

        public Vector2 Heading {
            get {
                return _heading.HasValue ? _heading.Value : Vector2.zero;
            }
        }
        #endregion

        #region Private

        protected bool _mobile;

        #endregion

        #region Public

        public override void ResetEntity() {
            base.ResetEntity ();
            ResetSpeed ();
        }

        public void ResetSpeed() {
            _mobile = true;
            _actualSpeed = InitialSpeed;
        }

        public void SetSpeed (float speed) {
            _actualSpeed = speed;

        }

        #endregion

        #region Protected

        protected override void UpdateEntity (float deltaTime)
        {
            if (_heading.HasValue && _mobile)
            {

                _actualSpeed += Acceleration * Time.deltaTime;
                // Clamping at 0 also stops a negative Acceleration from reversing the direction of
                // travel.
                _actualSpeed = Mathf.Clamp(_actualSpeed, 0, SpeedCap);

                transform.position += (Vector3)_heading.Value.normalized * _actualSpeed * deltaTime;

                float signedAngle = Vector2.SignedAngle(_heading.Value, _targetDirection);

                // The turn is proportional to the remaining angle, keeps its sign and is capped at
                // _maxRotationSpeed degrees per frame. Example: 90° off course, deltaTime 0.02 and
                // ManeuverAbility 5 give 9°, which is cut to 6° when _maxRotationSpeed is 6.
                float rotation = Mathf.Sign(signedAngle) * Mathf.Min(Mathf.Abs(signedAngle) * deltaTime * ManeuverAbility, _maxRotationSpeed);

                if (Mathf.Abs(rotation) > 0f )
                {
                    _heading = Quaternion.AngleAxis(rotation, Vector3.forward) * _heading;
                }

                if (_avatar != null && _avatar.Trail != null && _avatar.Trail.ParticleSystem != null) {

                    ParticleSystem.MainModule trailMain = _avatar.Trail.ParticleSystem.main;

                    float headingAngle = Vector2.SignedAngle(_heading.Value, Vector2.up);

                    // Particle start rotation is given in radians, so the angle between the
                    // heading and up is converted.
                    trailMain.startRotation = new ParticleSystem.MinMaxCurve(headingAngle * Mathf.Deg2Rad);


                }
            }
        }

        #endregion

        public virtual void SetAvatar (Avatar avatar)
        {
            var trailExisted = false;
            Trail trail = null;

            if (_avatar != null && _avatar.Trail != null)
            {
                trail = _avatar.Trail;
                // The trail is detached before the old avatar is destroyed, so it survives and can
                // be handed to the new avatar.
                _avatar.Trail.transform.SetParent(null, false);

                trailExisted = true;
            }

            // The new avatar takes the old avatar's rotation, or the entity's own rotation when
            // there was no avatar.
            var rotation = transform.rotation;

            if (_avatar != null)
            {
                rotation = _avatar.transform.rotation;
                Destroy(_avatar.gameObject);
                _avatar = null;
            }

            avatar.transform.SetParent(this.transform, false);
            avatar.transform.position = this.transform.position;
            avatar.transform.rotation = rotation;

            _avatar = avatar;

            if (trailExisted)
            {
                _avatar.SetTrail(trail);
            }

            _avatar.gameObject.SetActive(true);
        }
    }
}
