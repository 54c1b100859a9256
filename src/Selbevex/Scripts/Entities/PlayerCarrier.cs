/*
 * The player's ship turns touch drags into a target direction, snaps the avatar to the current
 * heading each update while squashing its width during turns, and animates the avatar's local
 * offset. Awake subscribes to static game-scene and customization events, and OnDestroy removes
 * those handlers. Setup builds the ship avatar and trail from player data and hooks input.
 * Immunity is always recomputed as the OR of the scene shield, the fury flag and the requested
 * value, so shield, fury and timed invincibility can overlap. While a game runs, the coin magnet
 * reports caught items, and each item is pulled toward the avatar by its own coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Entities.Avatars.Components;
using Selbevex.Scripts.Interfaces;
using Selbevex.Scripts.Utilities;
using Selbevex.Scripts.Views;
using UnityEngine;

namespace Selbevex.Scripts.Entities
{
    public class PlayerCarrier : FlyingEntity, IFuryModeHandler
    {
        /// <summary>
        /// Moved and rotated toward _targetDirection in UpdateArrow, so it shows where drags are
        /// steering.
        /// </summary>
        [SerializeField] private Transform _directionArrow;
        [SerializeField] private Transform _avatarTransform;
        [SerializeField] private FuryCircleTrigger _furyIndicator;
        [SerializeField] private GameObject _shieldEffect;
        /// <summary>
        /// _furyColor is overwritten from the fury data each time fury mode starts.
        /// </summary>
        [SerializeField] private Color _regularColor;
        [SerializeField] private Color _furyColor;
        [SerializeField] private CoinMagnet _coinMagnet;

        private CameraController _cameraController;
        private InputController _inputController;
        /// <summary>
        /// Turn accumulator kept in [-1, 1]; it drifts toward the sign of the turn angle at
        /// deltaTime per second.
        /// </summary>
        private float _direction;
        private bool _isDragging;
        /// <summary>
        /// Guards against adding the input handlers twice, because RegisterInputs is called from
        /// both Setup and ResetEntity.
        /// </summary>
        private bool _inputReady;
        private bool _inFury;
        /// <summary>
        /// True while an offset coroutine runs, including its delay; OnDrag ignores input during
        /// that time.
        /// </summary>
        private bool _lockMovement;
        /// <summary>
        /// Target of the offset animation; it is read when the animation begins, after any delay.
        /// </summary>
        private Vector3 _localOffset;
        private Coroutine _offsetCoroutine;
        private Coroutine _invinciblityAnimationCoroutine;
        /// <summary>
        /// Kept so StopInvinciblityAnimation can cancel this exact tween by its uniqueId.
        /// </summary>
        private LTDescr _invinciblityAnimationTween;

        [SerializeField] private AnimationCurve _offsetCurve;
        /// <summary>
        /// Used by ResetAvatarOffset when the avatar returns to zero.
        /// </summary>
        [SerializeField] private AnimationCurve _reverseOffsetCurve;

        /// <summary>
        /// A small drag moves the target by its normalized delta times this times 0.05, so the
        /// default of 5 gives 0.25 per drag event.
        /// </summary>
        public float DragEffectMultiplier = 5f;
        public float MaxParticleCountMultiplier = 5f;
        public float LifeTimeMultiplier = 2f;
        /// <summary>
        /// Passed to the trail when fury starts; its reciprocal is passed when fury ends.
        /// </summary>
        public float EmissionMultiplier = 100f;
        /// <summary>
        /// Horizontal scale of the avatar, clamped to 0.7..1 in UpdateRotation.
        /// </summary>
        private float _scaleMultiplier = 1f;

        public bool IsInInvinciblityAnimation { get; private set; }

        private Coroutine _magnetPullCoroutine;
        /// <summary>
        /// Items currently being pulled; it stops a second coroutine from starting for the same
        /// transform.
        /// </summary>
        private HashSet<Transform> _magnetPull = new HashSet<Transform>();

        /// <summary>
        /// The handlers are registered on static events, so they hold a reference to this instance
        /// until OnDestroy removes them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            GameSceneController.ShieldEffectStarted += OnShieldEffectStarted;
            GameSceneController.ShieldEffectEnded += OnShieldEffectEnded;
            GameSceneController.GameResumed += OnGameResumed;
            GameSceneController.GameStarted += OnGameStarted;
            GameSceneController.GameStopped += OnGameStopped;
            ShipCustomizationItem.ShipEquipped += OnShipEquipped;
            TrailCustomizationItem.TrailEquipped += OnTrailEquipped;
            _cameraController = Scripts.Controllers.Game.Instance.GameSceneController.CameraController;
        }

        /// <summary>
        /// The argument is ignored; the trail is rebuilt from whatever PlayerData.ActiveTrail now
        /// holds.
        /// </summary>
        private void OnTrailEquipped(TrailCustomizationItem trailCustomizationItem)
        {
            _avatar.SetTrail(AssetContainer.Instance.CreateTrail(Scripts.Controllers.Game.Instance.PlayerData.ActiveTrail));
        }

        /// <summary>
        /// Rebuilds the ship from PlayerData's active ship and id; SetAvatar carries the current
        /// local offset over to the new avatar.
        /// </summary>
        private void OnShipEquipped(ShipCustomizationItem shipCustomizationItem)
        {
            SetAvatar(AssetContainer.Instance.CreateShipAvatar(Scripts.Controllers.Game.Instance.PlayerData.ActiveShip, Scripts.Controllers.Game.Instance.PlayerData.ActiveShipId));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GameSceneController.ShieldEffectStarted -= OnShieldEffectStarted;
            GameSceneController.ShieldEffectEnded -= OnShieldEffectEnded;
            GameSceneController.GameResumed -= OnGameResumed;
            GameSceneController.GameStarted -= OnGameStarted;
            GameSceneController.GameStopped -= OnGameStopped;
            ShipCustomizationItem.ShipEquipped -= OnShipEquipped;
            TrailCustomizationItem.TrailEquipped -= OnTrailEquipped;
        }

        /// <summary>
        /// A null inputController keeps the previously stored controller. With reset false, the
        /// position, rotation and offset are left unchanged and only the avatar, trail, target
        /// direction and speed are refreshed.
        /// </summary>
        public void Setup(InputController inputController, bool reset = true)
        {
            // Register inputs
            if (inputController)
            {
                _inputController = inputController;
                // Per-frame delta is the default handling; ToggleHandling(true) switches it off.
                _inputController.UsePerFrameDelta = true;
                RegisterInputs();
            }

            SetAvatar(AssetContainer.Instance.CreateShipAvatar(Scripts.Controllers.Game.Instance.PlayerData.ActiveShip, Scripts.Controllers.Game.Instance.PlayerData.ActiveShipId));
            _avatar.SetTrail(AssetContainer.Instance.CreateTrail(Scripts.Controllers.Game.Instance.PlayerData.ActiveTrail));
            // The ship starts steering straight up until the first drag.
            _targetDirection = Vector2.up;
            gameObject.SetActive(true);

            ResetSpeed();
            if (reset)
            {
                // ResetEntity re-registers inputs (a no-op if they are already registered),
                // reopens the trail and restores full alpha. ResetAvatarOffset(0) then eases the
                // avatar back to zero over 1.5 s, which locks movement until it finishes.
                transform.position = Vector3.zero;
                _avatarTransform.up = Vector2.up;
                _heading = transform.up;
                ResetEntity();
                ResetAvatarOffset(0f);
            }
        }

        /// <summary>
        /// Does nothing unless a blink is running. Alpha is forced back to 1 so the ship is not
        /// left half-faded.
        /// </summary>
        public void StopInvinciblityAnimation()
        {
            if (_invinciblityAnimationCoroutine != null)
            {
                LeanTween.cancel(_avatar.gameObject, _invinciblityAnimationTween.uniqueId);
                CoroutineController.Instance.StopChildCoroutine(_invinciblityAnimationCoroutine);
                _avatar.SetColor(new Color(_avatar.CurrentColor.r, _avatar.CurrentColor.g, _avatar.CurrentColor.b, 1f));
                IsInInvinciblityAnimation = false;
                _invinciblityAnimationCoroutine = null;
            }
        }

        /// <summary>
        /// Ignored while a blink is already running; colorTweenTime is the length of each single
        /// fade.
        /// </summary>
        public void StartInvinciblityAnimation(float colorTweenTime)
        {
            if (_invinciblityAnimationCoroutine == null)
            {
                _invinciblityAnimationCoroutine = CoroutineController.Instance.StartChildCoroutine(InvinciblityAnimation(colorTweenTime));
                IsInInvinciblityAnimation = true;
            }
        }

        public override void ResetEntity()
        {
            base.ResetEntity();

            if (_inputController)
            {
                // Register inputs
                RegisterInputs();
            }

            _avatar.Trail.OpenTrail();

            _avatar.SetColor(new Color(_avatar.CurrentColor.r, _avatar.CurrentColor.g, _avatar.CurrentColor.b, 1f));
        }

        /// <summary>
        /// Copies the old avatar transform's local position onto the new avatar, so swapping ships
        /// keeps the current offset. Without an old transform, the new avatar keeps its own
        /// position.
        /// </summary>
        public override void SetAvatar(Avatars.Avatar avatar)
        {
            var tempLocal = Vector3.zero;
            var offsetReady = false;
            if (_avatarTransform)
            {
                tempLocal = _avatarTransform.localPosition;
                offsetReady = true;
            }

            base.SetAvatar(avatar);

            // Rotation, scale and offset code all write to _avatarTransform, so it must follow the
            // new avatar.
            _avatarTransform = avatar.transform;
            if (offsetReady)
            {
                _avatarTransform.localPosition = tempLocal;
            }
        }


        /// <summary>
        /// Replaces any running offset animation. The new one starts from the current local
        /// position, so an interrupted move continues without a jump.
        /// </summary>
        public void SetAvatarOffset(Vector3 localOffset, float duration, bool useReverseCurve = false, float delay = 0f)
        {
            _localOffset = localOffset;
            if (_offsetCoroutine != null)
            {
                CoroutineController.Instance.StopCoroutine(_offsetCoroutine);
                _offsetCoroutine = null;
            }

            _offsetCoroutine = CoroutineController.Instance.StartCoroutine(OffsetCoroutine(duration, useReverseCurve ? _reverseOffsetCurve : _offsetCurve, delay));
        }

        public void ResetAvatarOffset(float delay)
        {
            SetAvatarOffset(Vector3.zero, 1.5f, true, delay);
        }

        /// <summary>
        /// Moves the avatar from its current local position to _localOffset along the curve. For
        /// example, with duration 1.5 at timer 0.75, the position is Lerp(start, target,
        /// curve(0.5)). A gap of 0.1 or less, measured in x and y only, snaps at once.
        /// </summary>
        private IEnumerator OffsetCoroutine(float duration, AnimationCurve curve, float delay = 0f)
        {
            _lockMovement = true;
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            var timer = 0f;
            var startVec = _avatarTransform.localPosition;
            var targetVec = _localOffset;
            var d = Vector2.Distance(startVec, targetVec);
            if (d > 0.1f)
            {
                while (timer < duration)
                {
                    _avatarTransform.localPosition = Vector3.Lerp(startVec, targetVec, curve.Evaluate(timer / duration));
                    yield return null;
                    // Time advances after the yield, so the first frame uses curve(0).
                    timer += Time.deltaTime;
                }
                
            }

            // The final snap lands exactly on the target however the frame times add up, and only
            // then is movement unlocked.
            _avatarTransform.localPosition = targetVec;
            _lockMovement = false;
        }

        /// <summary>
        /// The handlers removed here are added back by ResetEntity or Setup for input, and by game
        /// start or resume for the magnet.
        /// </summary>
        private void OnDisable()
        {
            if (_inputController)
            {
                UnregisterInputs();
            }

            _coinMagnet.CaughtItem -= OnCoinMagnetCaughtItem;
        }

        private void RegisterInputs()
        {
            if (!_inputReady && _inputController != null)
            {
                _inputController.Drag += OnDrag;
                _inputController.PointerDown += OnPointerDown;
                _inputController.PointerUp += OnPointerUp;
                _inputReady = true;
            }
        }

        /// <summary>
        /// _inputReady is cleared even without a controller, so the next RegisterInputs can
        /// subscribe again.
        /// </summary>
        private void UnregisterInputs()
        {
            if (_inputController != null)
            {
                _inputController.Drag -= OnDrag;
                _inputController.PointerDown -= OnPointerDown;
                _inputController.PointerUp -= OnPointerUp;
            }

            _inputReady = false;
        }

        private void OnPointerUp(int i)
        {
            _isDragging = false;
        }

        private void OnPointerDown(int i)
        {
        }

        /// <summary>
        /// Drags smaller than 0.2 after dividing by Dpi nudge the target, and larger drags replace
        /// it. Example: a delta of (30,0) at Dpi 300 gives 0.1, so the target (0,1) becomes
        /// (0.25,1); its squared length of 1.0625 exceeds 1, so it is normalized to about
        /// (0.24,0.97). A delta of (90,0) gives 0.3 and sets the target straight to (1,0).
        /// </summary>
        private void OnDrag(int i, Vector2 delta)
        {
            if (_lockMovement)
            {
                return;
            }

            _isDragging = true;
            if (delta.magnitude / ScreenUtility.Instance.Dpi < .2f)
            {
                delta.Normalize();
                _targetDirection.x += delta.x * DragEffectMultiplier * 0.05f;
                _targetDirection.y += delta.y * DragEffectMultiplier * 0.05f;
                if (_targetDirection.sqrMagnitude > 1f)
                {
                    _targetDirection.Normalize();
                }
            }
            else
            {
                _targetDirection = delta.normalized;
            }
        }

        /// <summary>
        /// Assumes an input controller has already been given to Setup.
        /// </summary>
        public void ToggleHandling(bool alternative)
        {
            if (alternative)
            {
                _inputController.UsePerFrameDelta = false;
            }
            else
            {
                _inputController.UsePerFrameDelta = true;
            }
        }

        public void ToggleFuryIndicator(bool on)
        {
            _furyIndicator.enabled = on;
        }

        public void ToggleDirectionArrow(bool on)
        {
            _directionArrow.gameObject.SetActive(on);
        }

        public void ToggleCoinMagnet(bool on)
        {
            _coinMagnet.Toggle(on);
        }

        /// <summary>
        /// The camera follows the heading only during fury, and only when the debug camera-skew
        /// flag is on.
        /// </summary>
        protected override void UpdateEntity(float deltaTime)
        {
            base.UpdateEntity(deltaTime);

            if (_avatarTransform && _heading.HasValue)
            {
                UpdateRotation(deltaTime);
            }

            if (_directionArrow)
            {
                UpdateArrow();
            }

            if (GlobalDebugConfig.UseCameraSkew && _inFury)
            {
                _cameraController.SetTarget(Heading);
            }
        }

        /// <summary>
        /// The avatar snaps to the heading every frame. The angle of that change decides whether
        /// the ship counts as turning (more than 1 degree). While _direction and the angle share a
        /// sign, the width shrinks at 0.5 per second, for example from 1 to 0.7 in 0.6 s of steady
        /// turning. An opposite sign grows it back, and flying straight restores it at 1 per
        /// second.
        /// </summary>
        private void UpdateRotation(float deltaTime)
        {
            var angle = Vector2.SignedAngle(_avatarTransform.up, _heading.Value);
            var turningLeftOrRight = Mathf.Abs(angle) > 1f;
            if (_heading.HasValue)
            {
                if (turningLeftOrRight) // When turning left or right
                {
                    var speed = .5f;
                    if (angle < 0f)
                    {
                        _direction = Mathf.Clamp(_direction - deltaTime, -1f, 1f);
                    }
                    else if (angle > 0f)
                    {
                        _direction = Mathf.Clamp(_direction + deltaTime, -1f, 1f);
                    }

                    var deltaScaleMultiplier = (_direction * angle) < 0 ? deltaTime : -deltaTime;
                    deltaScaleMultiplier *= speed;
                    _scaleMultiplier = Mathf.Clamp(_scaleMultiplier + deltaScaleMultiplier, .7f, 1f);
                }

                _avatarTransform.up = _heading.Value;
            }

            if (!turningLeftOrRight) // When not turning
            {
                var speed = 1f;
                _scaleMultiplier = Mathf.Clamp(_scaleMultiplier + deltaTime * speed, .7f, 1f);
            }

            // Only x is scaled, so the ship looks narrower but keeps its length.
            _avatarTransform.localScale = new Vector3(_scaleMultiplier, 1f, 1f);
        }

        private void UpdateArrow()
        {
            // Each frame it covers 20% of the remaining distance to the target direction, used as
            // a local position, so how fast it settles depends on the frame rate.
            _directionArrow.localPosition = Vector2.Lerp(_directionArrow.localPosition, _targetDirection, .2f);
            _directionArrow.up = _targetDirection;
        }

        /// <summary>
        /// Turning fury off passes the reciprocals of the multipliers used when turning it on, and
        /// the trail lifetime is updated from the current speed.
        /// </summary>
        private void ToggleFuryAvatar(bool on)
        {
            if (on)
            {
                _avatar.SetColor(_furyColor);
                _avatar.Trail.SetColor(_furyColor);
                _avatar.Trail.SetEmissionRateOverTimeMultiplier(EmissionMultiplier);
                _avatar.Trail.SetEmissionRateOverDistanceMultiplier(EmissionMultiplier);
                _avatar.Trail.SetEmissionRateOverDistanceMultiplier(EmissionMultiplier);
                _avatar.Trail.UpdateLifeTime(true, _actualSpeed);
                _avatar.Trail.SetMaxParticlesMultiplier(MaxParticleCountMultiplier);
            }
            else
            {
                _avatar.SetColor(_regularColor);
                _avatar.Trail.SetColor(_regularColor);
                _avatar.Trail.SetEmissionRateOverTimeMultiplier(1f / EmissionMultiplier);
                _avatar.Trail.SetEmissionRateOverDistanceMultiplier(1f / EmissionMultiplier);
                _avatar.Trail.SetEmissionRateOverDistanceMultiplier(1f / EmissionMultiplier);
                _avatar.Trail.UpdateLifeTime(false, _actualSpeed);
                _avatar.Trail.SetMaxParticlesMultiplier(1f / MaxParticleCountMultiplier);
            }
        }

        /// <summary>
        /// Restarts the blink and requests immunity. It also turns off physics collisions between
        /// the player layer and both FurySpawn and layer 19. When the timer ends, collisions come
        /// back and the requested immunity is dropped, though shield or fury still keep the ship
        /// immune through ToggleImmunity.
        /// </summary>
        public void SetInvincibleForGivenTime(float time)
        {
            StopInvinciblityAnimation();
            ToggleImmunity(true);
            Physics2D.IgnoreLayerCollision((int)GameLayersEnum.FurySpawn, (int)GameLayersEnum.Player);
            Physics2D.IgnoreLayerCollision(19, (int)GameLayersEnum.Player);
            StartInvinciblityAnimation(.5f);
            CoroutineController.Instance.StartTimerCoroutine("Invincible", time, () =>
            {
                Physics2D.IgnoreLayerCollision((int)GameLayersEnum.FurySpawn, (int)GameLayersEnum.Player, false);
                Physics2D.IgnoreLayerCollision(19, (int)GameLayersEnum.Player, false);
                ToggleImmunity(false);
                StopInvinciblityAnimation();
            });
        }

        private void OnCoinMagnetCaughtItem(Transform item)
        {
            if (!_magnetPull.Contains(item))
            {
                _magnetPull.Add(item);
                // Starts at 12 units per second and speeds up by 12 units per second each second.
                CoroutineController.Instance.StartCoroutine(MagnetPullCoroutine(item, 12f, 12f));
            }
        }

        /// <summary>
        /// Each frame the item moves toward the avatar by its speed times deltaTime. The loop ends
        /// once the item is inactive or within 0.01, and after 1 s the speed is about 24. Max(0, …)
        /// stops a negative start speed from pushing the item away.
        /// </summary>
        private IEnumerator MagnetPullCoroutine(Transform t, float initialVelocity, float acceleration)
        {
            while (t.gameObject.activeInHierarchy && Vector3.Distance(Avatar.transform.position, t.position) > 0.01f)
            {
                var delta = Avatar.transform.position - t.position;
                delta.Normalize();
                var velocity = delta * Mathf.Max(0, initialVelocity) * Time.deltaTime;
                t.position += velocity;
                yield return null;
                initialVelocity += acceleration * Time.deltaTime;
            }

            // Removing the item lets the same transform be pulled again when it is caught later.
            _magnetPull.Remove(t);
        }

        #region Events

        /// <summary>
        /// Resuming gives 2 s of invincibility before the magnet starts pulling coins again.
        /// </summary>
        private void OnGameResumed()
        {
            SetInvincibleForGivenTime(2f);
            _coinMagnet.CaughtItem += OnCoinMagnetCaughtItem;
        }

        private void OnGameStarted(GameMode gameMode, bool playerReset)
        {
            _coinMagnet.CaughtItem += OnCoinMagnetCaughtItem;
        }

        /// <summary>
        /// Stopping or pausing removes the blink and the magnet handler, and start or resume adds
        /// the handler back.
        /// </summary>
        private void OnGameStopped(bool isPaused)
        {
            StopInvinciblityAnimation();
            _coinMagnet.CaughtItem -= OnCoinMagnetCaughtItem;
        }

        /// <summary>
        /// _inFury is set before ToggleImmunity so the override sees it. The fury color is stored
        /// before ToggleFuryAvatar reads it, and speed becomes 1.5 times InitialSpeed.
        /// </summary>
        public void OnFuryModeEnter(FuryData furyData)
        {
            _inFury = true;
            SetSpeed(InitialSpeed * 1.5f);
            ToggleImmunity(true);
            _avatar.Trail.ToggleFuryMode(true);
            _furyColor = furyData.ShipColor;
            ToggleFuryAvatar(true);
        }

        /// <summary>
        /// Returns early when the game or scene controller is gone. Otherwise, for example, a
        /// request of false while fury is active still leaves the ship immune.
        /// </summary>
        protected override void ToggleImmunity(bool immune)
        {
            if (Scripts.Controllers.Game.Instance == null)
                return;

            if (Scripts.Controllers.Game.Instance.GameSceneController == null)
                return;

            base.ToggleImmunity(Scripts.Controllers.Game.Instance.GameSceneController.Shielded || _inFury || immune);
        }

        /// <summary>
        /// _inFury is cleared first, so the 2 s invincibility that follows decides immunity on its
        /// own.
        /// </summary>
        public void OnFuryModeExit(int rocketExplosionCount)
        {
            _inFury = false;
            SetInvincibleForGivenTime(2f);
            SetSpeed(InitialSpeed);
            _avatar.Trail.ToggleFuryMode(false);
            if (GlobalDebugConfig.UseCameraSkew)
            {
                _cameraController.SetTarget(Vector2.zero);
            }

            ToggleFuryAvatar(false);
        }

        private void OnShieldEffectStarted()
        {
            _shieldEffect.SetActive(true);
            ToggleImmunity(true);
        }

        /// <summary>
        /// Immunity is dropped 0.5 s later, and only if fury was not active when the shield ended.
        /// The OR in ToggleImmunity still applies at that moment.
        /// </summary>
        private void OnShieldEffectEnded()
        {
            _shieldEffect.SetActive(false);
            if (!_inFury)
            {
                CoroutineController.DoAfterGivenTime(.5f, () => ToggleImmunity(false));
            }
        }

        #endregion

        /// <summary>
        /// Loops until stopped from outside. Each pass tweens alpha from 1 to 0 or from 0 to 1 over
        /// colorTweenTime, and the tween's completion flips fadingIn. The WaitUntil blocks until
        /// that flip, so each new tween starts only after the previous one ends, and one full blink
        /// takes twice colorTweenTime.
        /// </summary>
        private IEnumerator InvinciblityAnimation(float colorTweenTime)
        {
            var fadingIn = false;
            var handledFadingIn = false;
            while (true)
            {
                _invinciblityAnimationTween = LeanTween.value(_avatar.gameObject, (fadingIn ? 0f : 1f), (fadingIn ? 1f : 0), colorTweenTime)
                    .setOnUpdate(delegate(float val)
                    {
                        _avatar.SetColor(new Color(_avatar.CurrentColor.r, _avatar.CurrentColor.g, _avatar.CurrentColor.b, val));
                    }).setOnComplete(delegate { fadingIn = !fadingIn; });
                yield return new WaitUntil(() => fadingIn != handledFadingIn);
                handledFadingIn = fadingIn;
            }
        }
    }
}
