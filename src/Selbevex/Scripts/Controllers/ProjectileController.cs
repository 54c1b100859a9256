/*
 * Spawns pooled rockets and steers them toward the player carrier, on a launch schedule chosen
 * from the game mode after a start delay. Initialize resets state, warms the pools and subscribes
 * to static events. Its delayed callback picks the per-frame delegate that Update runs while
 * elapsed time accumulates. Launchers are timers that raise a rocket type when their interval is
 * reached. Every launch goes through GetAvailableProjectile, which takes a rocket from the pool,
 * copies that type's tuning onto it and records it in the active list. Deactivated rockets leave
 * that list and go back to the pool, and Dispose deactivates them all, stops the endless spawner
 * and unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Interfaces;
using Selbevex.Scripts.Entities;
using Helpers;
using UnityEngine;
using Object = System.Object;
using Random = UnityEngine.Random;

namespace Selbevex.Scripts.Controllers
{
    /// <summary>
    /// As a fury-mode handler, entering fury explodes every live rocket at depth 0. While fury
    /// lasts, endless-mode launcher timers run faster and screen-edge launches come from any angle.
    /// </summary>
    public class ProjectileController : PanPlaneObject, IFuryModeHandler
    {
        private readonly Vector2 UpVector = Vector2.up;
        private readonly Vector2 RightVector = Vector2.right;
        private readonly Vector3 ForwardVector = Vector3.forward;

        /// <summary>
        /// Scales the delta passed to each launcher timer while fury is on. With 4, a launcher
        /// whose interval is 1.5 fires about every 0.375 s of real time.
        /// </summary>
        public float FuryModeMissileMultiplier = 4f;
        /// <summary>
        /// Screen-edge launches set speed to InitialSpeed * (1 + dot * factor), where dot is the
        /// rocket/carrier heading dot product clamped at 0. With factor 0.5 and unit headings
        /// pointing the same way, the rocket starts at 1.5x; perpendicular or opposing headings
        /// give 1x. Rotation-based launches use the flat 1 + factor.
        /// </summary>
        public float ProjectileOverspeedFactor;
        public float IdleTime = 4f;
        /// <summary>
        /// FirstInterval, SecondInterval and SecondSetInterval are the seconds the endless spawner
        /// waits after adding its first, second and third launchers. They count down only while not
        /// paused.
        /// </summary>
        public float FirstInterval = 10f;
        public float SecondInterval = 12f;
        public float SecondSetInterval = 40f;
        /// <summary>
        /// Launch intervals for the type 0, 1 and 2 launchers in the endless schedule.
        /// </summary>
        public float FirstTypetRocketInterval = 1.5f;
        public float SecondTypeRocketInterval = 3f;
        public float ThirdTypeRocketInterval = 3f;
        
        public float RegularRocketAcceleration;
        /// <summary>
        /// The list index is the rocket type. Only types 0, 1 and 2 get tuning in
        /// GetAvailableProjectile; any other index keeps zero speeds and an arrival speed of -1.
        /// </summary>
        [SerializeField] private List<GameObject> _rocketPrefabs;
        [SerializeField] private List<int> _rocketSpawnRates;
        /// <summary>
        /// Replaced by Initialize, reset to 6 when free mode starts, and increased by 1.5 after
        /// each free-mode launcher is added.
        /// </summary>
        [SerializeField] private float _launcherSpawnInterval;
        /// <summary>
        /// Seconds of elapsed time per difficulty level.
        /// </summary>
        [SerializeField] private float _launcherDifficultyIntervals;

        public int MaxLauncherNumber = 6;
        public float RocketSpawnAngle = 75f;
        public float RegularRocketArrivalSpeed = 11f;
        public float RegularRocketSpeedCap = 16f;
        public float RegularRocketManeuverAbility = 3f;
        public float RegularRocketTopSpeed = 13f;
        public float RecursionRocketAcceleration = 0.15f;
        public float RecursionRocketArrivalSpeed = 15f;
        public float RecursionRocketSpeedCap = 18f;
        public float RecursionRocketManeuverAbility = 2f;
        public float RecursionRocketTopSpeed = 16f;
        public float ChaserRocketAcceleration = 0.1f;
        public float ChaserRocketArrivalSpeed = 13f;
        public float ChaserRocketSpeedCap = 17f;
        public float ChaserRocketManeuverAbility = 3.5f;
        public float ChaserRocketTopSpeed = 14f;

        /// <summary>
        /// Rocket components of the prefabs, by the same index, read to restore a pooled recursion
        /// rocket's default Depth.
        /// </summary>
        private Rocket[] _rocketPrefabsArray;
        /// <summary>
        /// Integer truncation: 95 s elapsed with 30 s intervals gives difficulty 3. In free mode
        /// this caps the rocket type a new launcher may get.
        /// </summary>
        private int CurrentDifficulty => (int) (_elapsedTime / _launcherDifficultyIntervals);

        private List<ProjectileLauncher> _launchers;
        /// <summary>
        /// Rockets handed out and not yet deactivated. Loops over it run backwards so indices stay
        /// valid when deactivation removes entries through RocketOnDeactivated.
        /// </summary>
        private List<Rocket> _rockets;

        private PlayerCarrier _playerCarrier;
        private Transform _playerTransform;
        private Camera _playerCamera;

        private float _launcherSpawnTimer;
        /// <summary>
        /// While null, Update does nothing and elapsed time, and with it difficulty, does not
        /// advance.
        /// </summary>
        private Action _updateAction;

        private float _elapsedTime;
        private bool _furyMode;
        /// <summary>
        /// Counted only by screen-edge launches, even when no rocket comes back. Wave mode stops
        /// launching once it reaches _waveMaxRocketCount.
        /// </summary>
        private int _launchedRocketCount;
        private int _waveMaxRocketCount;
        private int _destroyedRocketCount;

        public static event Action ShieldBroken;
        public event Action RocketHitPlayer;
        private Coroutine _endlessModeLauncherSpawner;
        private bool _isPaused;
        /// <summary>
        /// Set when the endless schedule finishes, and turns on random launcher spawning in
        /// NormalUpdateExecution.
        /// </summary>
        private bool _freeMode;

        protected override void Awake()
        {
            base.Awake();
            // Each prefab must carry a Rocket component, and the array keeps the list's indices.
            _rocketPrefabsArray = new Rocket[_rocketPrefabs.Count];
            for (var i = 0; i < _rocketPrefabs.Count; i++)
            {
                _rocketPrefabsArray[i] = _rocketPrefabs[i].GetComponent<Rocket>();
            }
        }

        public void Initialize(int poolSize, int waveMaxRocketCount, float launcherSpawnRate,
            PlayerCarrier playerCarrier, Camera playerCamera, float delay = 2)
        {
            // Disposing the old launchers clears their subscribers, so none can fire into this
            // controller after reinitialization.
            if (_launchers != null)
                foreach (var launcher in _launchers)
                    launcher.Dispose();

            _freeMode = false;
            
            _launchers = null;

            _isPaused = false;

            Debug.LogWarning("Projectile controller reinitialized.");

            _launchedRocketCount = 0;

            _elapsedTime = 0f;
            _launcherSpawnInterval = launcherSpawnRate;

            _launchers = new List<ProjectileLauncher>();
            _rockets = new List<Rocket>(poolSize);
            
            _playerCarrier = playerCarrier;
            _playerTransform = _playerCarrier.transform;
            _playerCamera = playerCamera;
            
            // Registration pairs with UnregisterHandlers in Dispose, since the events are static
            // and outlive this object.
            CreatePools();
            RegisterHandlers();

            // After the delay, which is 2 s by default, the mode picks the schedule. Enemies sets
            // no automatic update, Waves stores the wave cap and launches directly, and every
            // other mode ticks launchers and starts the endless spawner.
            CoroutineController.DoAfterGivenTime(delay, () =>
            {
                switch (Game.Instance.Mode)
                {
                    case GameMode.Enemies:
                        _updateAction = null;
                        break;
                    case GameMode.Waves:
                        _waveMaxRocketCount = waveMaxRocketCount;
                        _updateAction = WaveModeUpdateExecution;
                        break;
                    default:
                        _updateAction = NormalUpdateExecution;
                        // The spawner runs on CoroutineController, not this object, so disabling
                        // this component does not stop it; it watches _isPaused instead.
                        _endlessModeLauncherSpawner = CoroutineController.Instance.StartCoroutine(EndlessModeLauncherSpawner());
                        break;
                }
            });
        }

        /// <summary>
        /// Elapsed time grows only while a schedule delegate is set, so difficulty counts from the
        /// end of the start delay.
        /// </summary>
        private void Update()
        {
            if (_updateAction != null)
            {
                _updateAction();
                _elapsedTime += Time.deltaTime;
            }
        }

        private void OnDisable()
        {
            // Lets the externally run spawner coroutine stop counting down while this component is
            // disabled.
            _isPaused = true;
        }

        private void OnEnable()
        {
            _isPaused = false;
        }

        /// <summary>
        /// explodeActives explodes each rocket at depth -1; otherwise each is deactivated without
        /// exploding.
        /// </summary>
        public void Clear(bool explodeActives = false)
        {
            for (var i = _rockets.Count - 1; i >= 0; i--)
            {
                if (explodeActives)
                    _rockets[i].Explode(-1);
                else
                    _rockets[i].DeactivateEntity();
            }
        }

        /// <summary>
        /// Rockets are deactivated before the list is cleared so each can be released back to the
        /// pool through RocketOnDeactivated.
        /// </summary>
        public void Dispose()
        {
            for (var i = _rockets.Count - 1; i >= 0; i--)
            {
                _rockets[i].DeactivateEntity();
            }

            if (_endlessModeLauncherSpawner != null)
            {
                CoroutineController.Instance.StopCoroutine(_endlessModeLauncherSpawner);
                _endlessModeLauncherSpawner = null;
            }
            
            _rockets.Clear();

            UnregisterHandlers();
        }

        /// <summary>
        /// Spawns at the launcher's position pushed startShiftMultiplier units along its up vector,
        /// using the rotation-based overload. The launch is not counted toward
        /// _launchedRocketCount. The rocket's up is set afterwards so it faces the launcher's up
        /// direction.
        /// </summary>
        public void LaunchRocketFromAnExternalLauncher(Transform launcher, int launcherType = 0, float targetingDelay = 0f, float startShiftMultiplier = 1f, Action<Rocket> customAnimation = null)
        {
            var projectile = LaunchProjectile(launcherType, _playerCarrier,
                launcher.position + launcher.up * startShiftMultiplier,
                launcher.rotation, false, targetingDelay, false, launcher.up, customAnimation);

            projectile.transform.up = launcher.up;
        }

        private void OnGameOver(bool isFinishedSuccess)
        {
            // Disabling stops Update and, through OnDisable, marks the controller paused. Every
            // live rocket then explodes at depth -1.
            enabled = false;
            _launchedRocketCount = Game.Instance.ChallengeController.RocketsDestroyed;
            DestroyAllRockets();
        }

        private void RegisterHandlers()
        {
            Player.Hit += PlayerOnContact;
            Rocket.Expired += RocketOnExpired;
            Rocket.Exploded += RocketOnExploded;
            Rocket.Deactivated += RocketOnDeactivated;
            Rocket.CollidedWithRocket += RocketOnCollidedWithRocket;
            RecursionRocket.ReadyForSplit += RecursionRocketOnReadyForSplit;
            ChallengeController.GameOver += OnGameOver;
            GameSceneController.GameStopped += OnGameStopped;
        }

        private void UnregisterHandlers()
        {
            Player.Hit -= PlayerOnContact;
            Rocket.Expired -= RocketOnExpired;
            Rocket.Exploded -= RocketOnExploded;
            Rocket.Deactivated -= RocketOnDeactivated;
            Rocket.CollidedWithRocket -= RocketOnCollidedWithRocket;
            RecursionRocket.ReadyForSplit -= RecursionRocketOnReadyForSplit;
            ChallengeController.GameOver -= OnGameOver;
            GameSceneController.GameStopped -= OnGameStopped;
        }

        /// <summary>
        /// Splits into two type 1 rockets turned +60 and -60 degrees about the z axis from the
        /// parent, each one depth shallower. A depth-2 parent pointing up yields two depth-1
        /// children angled 60 degrees to each side. The cast requires the type 1 prefab to be a
        /// RecursionRocket. The depth set here overrides the prefab default that
        /// GetAvailableProjectile applied.
        /// </summary>
        private void RecursionRocketOnReadyForSplit(RecursionRocket recursionRocket)
        {
            var heading = recursionRocket.transform.rotation * Quaternion.AngleAxis(60f, ForwardVector);
            var rocket = LaunchProjectile(1, _playerCarrier, recursionRocket.transform.position, heading);
            ((RecursionRocket) rocket).Depth = recursionRocket.Depth - 1;
            
            heading = recursionRocket.transform.rotation * Quaternion.AngleAxis(-60f, ForwardVector);
            rocket = LaunchProjectile(1, _playerCarrier, recursionRocket.transform.position, heading);
            ((RecursionRocket) rocket).Depth = recursionRocket.Depth - 1;
        }

        private void RocketOnExpired(Rocket rocket, Vector2 pos)
        {
        }

        private void RocketOnExploded(Rocket rocket, Vector2 pos, int depth)
        {
        }

        private void RocketOnDeactivated(Rocket rocket)
        {
            // Removing before release keeps _rockets holding only active rockets.
            _rockets.Remove(rocket);
            PoolManager.ReleaseObject(rocket.gameObject);
        }

        private void RocketOnCollidedWithRocket(Rocket rocket)
        {
        }

        /// <summary>
        /// A contact on the FurySpawn layer raises the hit event and breaks the shield only when
        /// shielded outside fury. It then explodes that rocket at depth 0 in fury and -1 otherwise.
        /// Layer 19 only raises the hit event.
        /// </summary>
        private void PlayerOnContact(Collider2D collider2D)
        {
            if (collider2D.gameObject.layer == (int)GameLayersEnum.FurySpawn)
            {
                RocketHitPlayer?.Invoke();

                if (Game.Instance.GameSceneController.Shielded && !_furyMode)
                {
                    ShieldBroken?.Invoke();
                }

                var rocket = collider2D.GetComponent<Rocket>();
                rocket.Explode(_furyMode ? 0 : -1);
            } else if (collider2D.gameObject.layer == 19)
            {
                RocketHitPlayer?.Invoke();
            }
        }

        /// <summary>
        /// Ticks every launcher, and in free mode adds a random launcher each time the spawn timer
        /// passes the interval. At the MaxLauncherNumber cap the timer is not reset.
        /// </summary>
        private void NormalUpdateExecution()
        {
            foreach (var launcher in _launchers)
            {
                launcher.TickTimer(Time.deltaTime * (_furyMode ? FuryModeMissileMultiplier : 1f));
            }
            if (_freeMode)
            {
                _launcherSpawnTimer += Time.deltaTime;
                if (_launcherSpawnTimer >= _launcherSpawnInterval)
                {
                    if (_launchers.Count >= MaxLauncherNumber) return;
                    _launcherSpawnTimer = 0f;
                    // The interval is random between 5 and 10 s. The type is a random prefab index
                    // clamped to the current difficulty: with 3 prefabs at difficulty 1, a roll of
                    // 2 gives type 1.
                    var launcher = new ProjectileLauncher(Random.Range(5f, 10f),
                        Mathf.Clamp(Random.Range(0, _rocketPrefabs.Count), 0, CurrentDifficulty));
                    launcher.ReadyForLaunch += LauncherOnReadyForLaunch;
                    _launchers.Add(launcher);
                    _launcherSpawnInterval += 1.5f;
                }
            }
        }

        /// <summary>
        /// With defaults 10, 12 and 40, unpaused time brings a type 0 launcher at 0 s, type 1 at 10
        /// s, type 2 at 22 s, then another of each at 62 s, before free mode begins with a 6 s
        /// spawn interval.
        /// </summary>
        private IEnumerator EndlessModeLauncherSpawner()
        {

            AddLauncher(FirstTypetRocketInterval, 0);
            var timer = FirstInterval;

            while (timer > 0f)
            {
                yield return null;
                if (!_isPaused)
                {
                    timer -= Time.deltaTime;
                }
            }
            
            AddLauncher(SecondTypeRocketInterval, 1);
            timer = SecondInterval;

            while (timer > 0)
            {
                yield return null;
                if (!_isPaused)
                {
                    timer -= Time.deltaTime;
                }
            }
            
            AddLauncher(ThirdTypeRocketInterval, 2);
            timer = SecondSetInterval;

            while (timer > 0)
            {
                yield return null;
                if (!_isPaused)
                {
                    timer -= Time.deltaTime;
                }
            }
            
            AddLauncher(FirstTypetRocketInterval, 0);
            AddLauncher(SecondTypeRocketInterval, 1);
            AddLauncher(ThirdTypeRocketInterval, 2);
            _launcherSpawnInterval = 6f;
            _freeMode = true;
        }

        /// <summary>
        /// Launchers start with their timer already at the interval, so each fires on its first
        /// tick.
        /// </summary>
        private void AddLauncher(float interval, int type)
        {
            var launcher = new ProjectileLauncher(interval, type);
            launcher.ReadyForLaunch += LauncherOnReadyForLaunch;
            _launchers.Add(launcher);
        }

        /// <summary>
        /// Launches one rocket of type 0 or 1 (the integer range excludes 2) about once per second,
        /// until the wave cap is reached.
        /// </summary>
        private void WaveModeUpdateExecution()
        {
            _launcherSpawnTimer += Time.deltaTime;
            if (_launcherSpawnTimer > 1f && _launchedRocketCount < _waveMaxRocketCount)
            {
                _launcherSpawnTimer = 0f;
                LauncherOnReadyForLaunch(Random.Range(0, 2));
            }
        }

        private void DestroyAllRockets(int depth=-1)
        {
            for (var i = _rockets.Count - 1; i >= 0; i--)
            {
                _rockets[i].Explode(depth);
            }
        }

        /// <summary>
        /// In fury the angle is any whole degree from 0 to 359; otherwise it comes from
        /// DecideLaunchAngle. The rocket spawns past the screen border at that absolute angle, with
        /// direction distortion and the heading-based overspeed.
        /// </summary>
        private void LauncherOnReadyForLaunch(int rocketType)
        {
            var angle = _furyMode ? Random.Range(0, 360) : DecideLaunchAngle();
            Debug.Log(angle + " degrees");
            LaunchProjectile(rocketType, _playerCarrier, true, CalculateLaunchPosition(angle, true), true);
        }

        /// <summary>
        /// carrierAngle measures the carrier heading from up, counterclockwise positive. The roll
        /// lands within RocketSpawnAngle degrees of carrierAngle - 180, the direction behind the
        /// carrier. A negative result is wrapped by one turn: heading up with a roll of -180 gives
        /// 180.
        /// </summary>
        private float DecideLaunchAngle()
        {
            var angle = 0f;
            var carrierAngle = Vector2.SignedAngle(UpVector, _playerCarrier.Heading);
            angle = Random.Range(carrierAngle - 180f + RocketSpawnAngle, carrierAngle - 180f - RocketSpawnAngle);
            if (angle < 0f)
            {
                angle += 360f;
            }

            return angle;
        }

        /// <summary>
        /// Places the pooled rocket at position with the prefab rotation, resets it, then sets the
        /// target now or after targetingDelay. _launchedRocketCount is increased whether or not a
        /// rocket was obtained.
        /// </summary>
        private Rocket LaunchProjectile(int type, FlyingEntity target, bool distortDirection, Vector3 position,
            bool useOverspeedFactor = false, float targetingDelay = 0f)
        {
            var projectile = GetAvailableProjectile(type);
            if (projectile != null)
            {
                projectile.transform.position = position;
                projectile.ResetEntity();
                if (targetingDelay > 0f)
                {
                    CoroutineController.DoAfterGivenTime(targetingDelay, () =>
                    {
                        projectile.SetTarget(target, distortDirection);
                    });
                }
                else
                {
                    projectile.SetTarget(target, distortDirection);
                }
                if (useOverspeedFactor)
                {
                    var dot = Mathf.Max(0f, Vector2.Dot(projectile.Heading, target.Heading));
                    projectile.SetSpeed(projectile.InitialSpeed * (1f + dot * ProjectileOverspeedFactor));
                }
            }

            _launchedRocketCount++;

            return projectile;
        }

        /// <summary>
        /// The rocket is created with the given position and rotation. customAnimation runs after
        /// the reset and before targeting. headingOverride and changeDirection are passed through
        /// to SetTarget.
        /// </summary>
        private Rocket LaunchProjectile(int type, FlyingEntity target, Vector3 position, Quaternion rotationOverride,
            bool useOverspeedFactor = false, float targetingDelay = 0f, bool changeDirection = false, Vector3? headingOverride = null, Action<Rocket> customAnimation = null)
        {
            var projectile = GetAvailableProjectile(type, position, rotationOverride);
            if (projectile != null)
            {
                projectile.ResetEntity();
                customAnimation?.Invoke(projectile);
                if (targetingDelay > 0f)
                {
                    CoroutineController.DoAfterGivenTime(targetingDelay, () =>
                    {
                        projectile.SetTarget(target, changeDirection, headingOverride);
                    });
                }
                else
                {
                    projectile.SetTarget(target, changeDirection, headingOverride);
                }
                if (useOverspeedFactor)
                {
                    projectile.SetSpeed(projectile.InitialSpeed * (1f + ProjectileOverspeedFactor));
                }
            }

            return projectile;
        }

        /// <summary>
        /// A relative angle gets the carrier's heading angle added first. The border offset is
        /// scaled by 1.1, so the spawn point lies 10% farther from the player than the screen edge
        /// in that direction.
        /// </summary>
        private Vector2 CalculateLaunchPosition(float angle, bool useAbsoluteAngle = false)
        {
            var offset = ScreenBorderHelper.CalculateScreenBorderOffsetAtAngle(_playerCamera,
                useAbsoluteAngle ? angle : angle + Vector2.SignedAngle(UpVector, _playerCarrier.Heading));
            offset.x *= 1.1f;
            offset.y *= 1.1f;
            return _playerTransform.position + (Vector3) offset;
        }

        /// <summary>
        /// Position defaults to the origin and rotation to the prefab's own rotation. The type's
        /// top speed becomes InitialSpeed.
        /// </summary>
        private Rocket GetAvailableProjectile(int type, Vector3? position = null, Quaternion? rotation = null)
        {
            var availableProjectile = PoolManager.SpawnObject(_rocketPrefabs[type],
                position ?? Vector3.zero, rotation ?? _rocketPrefabs[type].transform.rotation);
            var rocketCmp = availableProjectile.GetComponent<Rocket>();

            var acceleration = 0f;
            var arrivalSpeed = -1f;
            var speedCap = 0f;
            var maneuverAbility = 0f;
            var topSpeed = 0f;

            switch (type)
            {
                case 0:
                    acceleration = RegularRocketAcceleration;
                    arrivalSpeed = RegularRocketArrivalSpeed;
                    speedCap = RegularRocketSpeedCap;
                    maneuverAbility = RegularRocketManeuverAbility;
                    topSpeed = RegularRocketTopSpeed;
                    break;
                case 1:
                    acceleration = RecursionRocketAcceleration;
                    arrivalSpeed = RecursionRocketArrivalSpeed;
                    speedCap = RecursionRocketSpeedCap;
                    maneuverAbility = RecursionRocketManeuverAbility;
                    topSpeed = RecursionRocketTopSpeed;
                    break;
                case 2:
                    acceleration = ChaserRocketAcceleration;
                    arrivalSpeed = ChaserRocketArrivalSpeed;
                    speedCap = ChaserRocketSpeedCap;
                    maneuverAbility = ChaserRocketManeuverAbility;
                    topSpeed = ChaserRocketTopSpeed;
                    break;
            }

            rocketCmp.Acceleration = acceleration;
            rocketCmp.ArrivalSpeed = arrivalSpeed;
            rocketCmp.SpeedCap = speedCap;
            rocketCmp.InitialSpeed = topSpeed;
            rocketCmp.ManeuverAbility = maneuverAbility;
            // A pooled recursion rocket may still carry a reduced depth from an earlier split, so
            // depth is reset to the prefab's value.
            if (rocketCmp is RecursionRocket recursionRocket)
                recursionRocket.Depth = ((RecursionRocket) _rocketPrefabsArray[type]).Depth;
            // Every rocket handed out is tracked here until its Deactivated event removes it.
            _rockets.Add(rocketCmp);
            return rocketCmp;
        }

        /// <summary>
        /// Warms 10 instances per prefab. A failure is logged so the remaining prefabs are still
        /// warmed.
        /// </summary>
        private void CreatePools()
        {
            foreach (var rocket in _rocketPrefabs)
            {
                try
                {
                    PoolManager.WarmPool(rocket, 10);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e.Message);
                }
            }
        }

        public void OnFuryModeEnter(FuryData furyData)
        {
            _furyMode = true;
            DestroyAllRockets(0);
        }

        public void OnFuryModeExit(int rocketExplosionCount)
        {
            _furyMode = false;
        }

        /// <summary>
        /// false means the game was stopped rather than paused, so the schedule is cleared and
        /// everything is disposed. The pause flag follows isPaused either way.
        /// </summary>
        private void OnGameStopped(bool isPaused)
        {
            if (!isPaused)
            {
                _updateAction = null;
                Dispose();
            }

            _isPaused = isPaused;
        }

        private void OnGameStarted(GameMode gameMode, bool resetPlayer)
        {
            _isPaused = false;
        }

        /// <summary>
        /// A repeating timer that raises its rocket type each time accumulated time reaches its
        /// interval.
        /// </summary>
        private class ProjectileLauncher
        {
            private readonly float _interval;
            private readonly int _projectileType;

            private float _timer;

            public void ResetTimer()
            {
                _timer = 0;
            }

            /// <summary>
            /// Clearing ReadyForLaunch drops the controller's subscription so a discarded launcher
            /// cannot trigger launches.
            /// </summary>
            public void Dispose()
            {
                ResetTimer();
                ReadyForLaunch = null;
                GC.SuppressFinalize(this);
            }

            public event Action<int> ReadyForLaunch;

            public ProjectileLauncher(float interval, int type)
            {
                _timer = interval;
                _interval = interval;
                _projectileType = type;
            }

            /// <summary>
            /// The timer resets to 0 instead of subtracting the interval, so any excess is dropped.
            /// With interval 3, a tick that brings the total to 3.4 fires once and starts again
            /// from 0.
            /// </summary>
            public void TickTimer(float duration)
            {
                _timer += duration;
                if (_timer >= _interval)
                {
                    _timer = 0;
                    ReadyForLaunch?.Invoke(_projectileType);
                }
            }
        }
    }

    public class PurchaseFailedOverlay : MonoBehaviour
    {
    
    }
}
