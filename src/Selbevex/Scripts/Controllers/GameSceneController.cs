/*
 * Runs one play session of the scene: starting, pausing or ending it, resuming it, and reacting to
 * what happens while it runs. Awake subscribes to game-over, shield and view-change events for the
 * object's whole lifetime. StartGame and ResumeGame attach the rocket, trail, fury and magnet
 * handlers, and StopGame detaches them. Those handlers share the fury, combo and shield flags and
 * the pooled collectable lists. Results go out through static events, so listeners need no
 * reference to this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Entities;
using Selbevex.Scripts.Utilities;
using UnityEngine;
using Views;

namespace Selbevex.Scripts.Controllers
{
    public class GameSceneController : MonoBehaviour
    {
        [SerializeField] private InputController _inputController;

        [SerializeField] private ProjectileController _projectileController;

        [SerializeField] private EnemyController _enemyController;

        [SerializeField] private PlayerCarrier _playerCarrier;

        [SerializeField] private Transform _playerCameraParent;

        [SerializeField] private CameraController _cameraController;

        [SerializeField] private BackgroundController _backgroundController;

        /// <summary>
        /// When set, LateUpdate keeps the camera parent at the player's position, pulled back 10
        /// units along z.
        /// </summary>
        [SerializeField] private bool _followPlayer;

        [SerializeField] private GameObject _coinPrefab;
        [SerializeField] private GameObject _shieldPrefab;
        [SerializeField] private GameObject _magnetPrefab;

        /// <summary>
        /// Moved every LateUpdate to sit over the player on screen, but only while camera skew is
        /// enabled.
        /// </summary>
        [SerializeField] private RectTransform _furyCircle;

        public static event Action<GameMode, bool> GameStarted;
        public static event Action<bool> GameStopped;
        public static event Action GameResumed;

        public static event Action<FuryData> FuryModeActivated;
        public static event Action<int> FuryModeDeactivated;

        public static event Action ShieldEffectStarted;
        public static event Action ShieldEffectEnded;
        
        public static event Action MagnetEffectStarted;
        public static event Action MagnetEffectEnded;

        public static event Action RocketHitTrail;

        /// <summary>
        /// Passed to ChangeCameraDistance when fury starts, and its reciprocal when fury ends, for
        /// example 1.3 and then about 0.769.
        /// </summary>
        public float FuryModeScaleRate = 1.3f;

        private bool _furyMode;
        private bool _shielded;
        /// <summary>
        /// Counts explosions while fury is active. It is zeroed when fury starts and again after
        /// the total has been reported at the end.
        /// </summary>
        private int _furyCombo;

        /// <summary>
        /// Tracks pooled collectables spawned in this session so CleanCollectables can return them.
        /// The lists are created in Start, so they are null before then.
        /// </summary>
        private List<GameObject> _coins;
        private List<GameObject> _shields;
        private List<GameObject> _magnets;

        public InputController InputController => _inputController;
        public ProjectileController ProjectileController => _projectileController;
        public EnemyController EnemyController => _enemyController;
        public PlayerCarrier PlayerCarrier => _playerCarrier;
        public CameraController CameraController => _cameraController;

        public bool IsPaused { get; private set; }
        public bool Shielded => _shielded;
        public int FuryCombo => _furyCombo;

        public bool FuryMode => _furyMode;

        /// <summary>
        /// These static subscriptions outlive a single session and are removed in OnDestroy. A
        /// static event would otherwise keep this destroyed instance referenced and keep calling
        /// it.
        /// </summary>
        private void Awake()
        {
            ChallengeController.GameOver += OnGameOver;
            Shield.ShieldCollected += OnShieldCollected;
            ProjectileController.ShieldBroken += OnShieldBroken;
            UIController.ViewChangeStarted += OnViewChangeStarted;
        }

        /// <summary>
        /// Shows the player without a live session: no input controller is passed, the arrow is
        /// hidden, no in-game handlers are attached and GameStarted is not raised. The avatar is
        /// then placed 20 units below and its offset eased back over 0.5.
        /// </summary>
        public void FauxStartGame(bool reset)
        {
            _playerCarrier.Setup(null, reset);
            _playerCarrier.ToggleDirectionArrow(false);
            _backgroundController.ToggleFollow(true);
            _playerCarrier.Avatar.transform.localPosition = Vector3.down * 20f;
            _playerCarrier.ResetAvatarOffset(0.5f);
        }

        /// <summary>
        /// Handlers are registered before GameStarted is raised, so anything started by listeners
        /// already sees rocket and fury events. VIP players get the coin magnet with no timer,
        /// unlike a collected magnet.
        /// </summary>
        public void StartGame(GameMode gameMode, bool resetPlayer)
        {
            IsPaused = false;
            _playerCarrier.Setup(_inputController, resetPlayer);
            _inputController.ToggleInput(true);
            _playerCarrier.ToggleDirectionArrow(true);
            RegisterInGameEvents();
            _playerCarrier.enabled = true;
            _playerCarrier.Avatar.ToggleTrail(true);
            _playerCarrier.gameObject.SetActive(true);
            GameStarted?.Invoke(gameMode, resetPlayer);
            if (Game.Instance.PlayerData.IsVip)
            {
                _playerCarrier.ToggleCoinMagnet(true);
                MagnetEffectStarted?.Invoke();
            }
            CoroutineController.Instance.AbortTimerCoroutine("Fury");
        }

        /// <summary>
        /// With isPaused true the shield flag and collectables are kept so ResumeGame can restore
        /// them. With false the session ends, the shield is dropped and every collectable goes back
        /// to the pool. Both cases abort the Fury and Magnet timers, so the magnet's 10-second end
        /// callback never runs after a stop.
        /// </summary>
        public void StopGame(bool isPaused = true)
        {
            _inputController.ToggleInput(false);
            _projectileController.enabled = false;
            _playerCarrier.enabled = false;
            _playerCarrier.Avatar.ToggleTrail(false);
            _playerCarrier.ToggleDirectionArrow(false);
            _playerCarrier.ToggleCoinMagnet(false);
            MagnetEffectEnded?.Invoke();
            UnregisterInGameEvents();
            if (!isPaused)
            {
                _shielded = false;
                CleanCollectables();
            }
            else
            {
                IsPaused = true;
            }
            // Raised in both cases so the shield visual hides during a pause; ResumeGame raises
            // ShieldEffectStarted again if the flag survived.
            ShieldEffectEnded?.Invoke();
            GameStopped?.Invoke(isPaused);
            CoroutineController.Instance.AbortTimerCoroutine("Fury");
            CoroutineController.Instance.AbortTimerCoroutine("Magnet");
        }

        /// <summary>
        /// Reverses StopGame step by step and also re-enables the projectile controller, which
        /// StopGame disabled.
        /// </summary>
        public void ResumeGame()
        {
            IsPaused = false;
            _inputController.ToggleInput(true);
            _playerCarrier.ToggleDirectionArrow(true);
            RegisterInGameEvents();
            _projectileController.enabled = true;
            _playerCarrier.enabled = true;
            _playerCarrier.Avatar.ToggleTrail(true);
            _playerCarrier.ResetEntity();
            if (_shielded)
            {
                ShieldEffectStarted?.Invoke();
            }
            
            if (Game.Instance.PlayerData.IsVip)
            {
                _playerCarrier.ToggleCoinMagnet(true);
                MagnetEffectStarted?.Invoke();
            }
            GameResumed?.Invoke();
        }

        /// <summary>
        /// Each += adds another copy of the delegate, so a handler runs once for every registration
        /// not yet matched by UnregisterInGameEvents.
        /// </summary>
        private void RegisterInGameEvents()
        {
            _projectileController.RocketHitPlayer += OnRocketHitPlayer;
            _playerCarrier.Avatar.Trail.CollidedWithRocket += TrailOnCollidedWithRocket;
            Rocket.Exploded += OnRocketExploded;
            FuryCircleTrigger.FuryModeReady += OnFuryModeReady;
            FuryCircleTrigger.FuryModeFinished += OnFuryModeFinished;
            Magnet.MagnetCollected += OnMagnetCollected;
        }

        private void UnregisterInGameEvents()
        {
            _projectileController.RocketHitPlayer -= OnRocketHitPlayer;
            _playerCarrier.Avatar.Trail.CollidedWithRocket -= TrailOnCollidedWithRocket;
            FuryCircleTrigger.FuryModeReady -= OnFuryModeReady;
            FuryCircleTrigger.FuryModeFinished -= OnFuryModeFinished;
            Rocket.Exploded -= OnRocketExploded;
            Magnet.MagnetCollected -= OnMagnetCollected;
        }

        /// <summary>
        /// Every tracked object is released to the pool and the lists are emptied. This throws if
        /// called before Start has created the lists.
        /// </summary>
        public void CleanCollectables()
        {
            foreach (var co in _coins)
            {
                PoolManager.ReleaseObject(co);
            }
            _coins.Clear();
            foreach (var co in _shields)
            {
                PoolManager.ReleaseObject(co);
            }
            _shields.Clear();
            foreach (var co in _magnets)
            {
                PoolManager.ReleaseObject(co);
            }
            _magnets.Clear();
        }

        /// <summary>
        /// Pre-creates 25 coins and 2 each of shields and magnets so the first explosions need not
        /// instantiate.
        /// </summary>
        private void Start()
        {
            _coins = new List<GameObject>();
            _shields = new List<GameObject>();
            _magnets = new List<GameObject>();
            PoolManager.WarmPool(_coinPrefab, 25);
            PoolManager.WarmPool(_shieldPrefab, 2);
            PoolManager.WarmPool(_magnetPrefab, 2);
        }

        private void OnDestroy()
        {
            ChallengeController.GameOver -= OnGameOver;
            Shield.ShieldCollected -= OnShieldCollected;
            ProjectileController.ShieldBroken -= OnShieldBroken;
            UIController.ViewChangeStarted -= OnViewChangeStarted;
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the player's position for this frame is final
        /// before the camera and fury circle follow it.
        /// </summary>
        private void LateUpdate()
        {
            
            if (_followPlayer)
            {
                _playerCameraParent.transform.position = _playerCarrier.transform.position + Vector3.back * 10f;
            }

            if (GlobalDebugConfig.UseCameraSkew)
            {
                // The player's world position becomes screen pixels, then has half the resolution
                // and the camera's local offset in pixels subtracted from it.
                _furyCircle.anchoredPosition = (Vector2) CameraController.PlayerCamera.WorldToScreenPoint(_playerCarrier.transform.position) -
                                               ScreenUtility.Instance.CurrentHalfResolution - CameraExtensions.WorldUnitsToPixels(CameraController.PlayerCamera, CameraController.PlayerCamera.transform.localPosition);
            }
        }

        /// <summary>
        /// A hit causes a short freeze only when fury or a shield absorbs it.
        /// </summary>
        private void OnRocketHitPlayer()
        {
            if (_furyMode || _shielded)
            {
                CoroutineController.Instance.StartCoroutine(FreezeFrame(3));
            }
        }

        /// <summary>
        /// Setting timeScale to 0 does not stop yield return null from resuming each frame, so this
        /// waits exactly ticks frames and then sets the scale to 1, not to whatever it was before.
        /// </summary>
        private IEnumerator FreezeFrame(int ticks)
        {
            Time.timeScale = 0f;
            for (int i = 0; i < ticks; i++)
            {
                yield return null;
            }
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Only rockets with a target drop loot. Each such explosion gives one coin, and a single
        /// roll decides any extra: up to 0.005 is a shield (0.5%), and from 0.005 to 0.015 is a
        /// magnet for non-VIP players (1%). VIP players get nothing extra in that second range.
        /// </summary>
        private void OnRocketExploded(Rocket rocket, Vector2 position, int depth)
        {
            if (rocket.Target != null)
            {
                GameObject coin = PoolManager.SpawnObject(_coinPrefab, position, Quaternion.identity);
                _coins.Add(coin);
                float value = UnityEngine.Random.value;
                if (value <= .005f)
                {
                    GameObject shield = PoolManager.SpawnObject(_shieldPrefab,
                        position + UnityEngine.Random.insideUnitCircle * UnityEngine.Random.value * 2f, Quaternion.identity);
                    _shields.Add(shield);
                }
                else if (value <= .015f && !Game.Instance.PlayerData.IsVip) //REALLY low chance to be a magnet IF player is not VIP
                {
                    GameObject magnet = PoolManager.SpawnObject(_magnetPrefab,
                        position + UnityEngine.Random.insideUnitCircle * UnityEngine.Random.value * 2f, Quaternion.identity);
                    _magnets.Add(magnet);
                }

                if (FuryMode)
                {
                    int radius = 2;
                    Vector2 point;
                    // The int overload of Range excludes its maximum, so this adds 0, 1 or 2 extra
                    // coins.
                    int count = UnityEngine.Random.Range(0, 3);
                    for (int i = 0; i < count; i++)
                    {
                        GameObject addCoin = PoolManager.SpawnObject(_coinPrefab, position, Quaternion.identity);
                        _coins.Add(addCoin);
                        float angle = UnityEngine.Random.value * 360;
                        // Each extra coin slides to a random point on a circle of radius 2; at an
                        // angle of 90 degrees the target is (x+2, y).
                        point.x = position.x + radius * Mathf.Sin(angle * Mathf.Deg2Rad);
                        point.y = position.y + radius * Mathf.Cos(angle * Mathf.Deg2Rad);
                        LeanTween.move(addCoin, point, .5f);
                    } 
                }
            }

            // This sits outside the target check, so every explosion during fury adds to the
            // combo, including ones without a target.
            if (FuryMode)
            {
                _furyCombo++;
            }
        }

        private void OnFuryModeReady()
        {
            _furyMode = true;
            _furyCombo = 0;
            // The fury data is looked up by the player's active fury index.
            FuryModeActivated?.Invoke(Singleton<AssetContainer>.Instance.FuryDatas[Game.Instance.PlayerData.ActiveFury]);
            _cameraController.ChangeCameraDistance(FuryModeScaleRate);
        }

        /// <summary>
        /// The combo is reported before it is cleared, and the player gets 2 seconds of immunity as
        /// fury ends.
        /// </summary>
        private void OnFuryModeFinished()
        {
            _furyMode = false;
            FuryModeDeactivated?.Invoke(_furyCombo);
            _cameraController.ChangeCameraDistance(1f / FuryModeScaleRate);
            _playerCarrier.StartImmunityTimer(2f);
            Debug.Log("Fury Mode Finished! " + _furyCombo);
            _furyCombo = 0;
        }

        private void OnMagnetCollected()
        {
            _playerCarrier.ToggleCoinMagnet(true);
            MagnetEffectStarted?.Invoke();
            // The timer named Magnet is the one StopGame aborts by name; when it expires it
            // removes the magnet.
            CoroutineController.Instance.StartTimerCoroutine("Magnet", 10f, () =>
            {
                MagnetEffectEnded?.Invoke();
                _playerCarrier.ToggleCoinMagnet(false);
            });
        }

        private void OnShieldCollected()
        {
            _shielded = true;
            ShieldEffectStarted?.Invoke();
        }

        private void OnShieldBroken()
        {
            _shielded = false;
            ShieldEffectEnded?.Invoke();
        }

        /// <summary>
        /// Ending fury through OnFuryModeFinished means the combo is still reported and the camera
        /// distance is scaled back.
        /// </summary>
        private void OnGameOver(bool success)
        {
            _playerCarrier.gameObject.SetActive(false);
            if (FuryMode)
            {
                OnFuryModeFinished();
            }
            _playerCarrier.ToggleCoinMagnet(false);
            MagnetEffectEnded?.Invoke();
        }

        /// <summary>
        /// Nothing happens during the intro or when the carrier or avatar is missing. Any content
        /// view hides the trail, and returning to None shows it again and eases the avatar offset.
        /// </summary>
        private void OnViewChangeStarted(ContentType contentType)
        {
            if (_playerCarrier != null && _playerCarrier.Avatar != null && Game.Instance.Status != GameStatus.Intro)
            {
                if (contentType != ContentType.None)
                {
                    _playerCarrier.Avatar.ToggleTrail(false);
                    return;
                }
                
                _playerCarrier.Avatar.ToggleTrail(true);
                _playerCarrier.ResetAvatarOffset(.5f);
            }
        }

        /// <summary>
        /// Touching the trail explodes the rocket at depth 0 and raises RocketHitTrail.
        /// </summary>
        private void TrailOnCollidedWithRocket(Rocket rocket)
        {
            rocket.Explode(0);
            RocketHitTrail?.Invoke();
        }
    }
}
