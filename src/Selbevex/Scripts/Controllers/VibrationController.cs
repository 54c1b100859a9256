/*
 * Vibrates the device for gameplay events, gated by a saved "Vibration" preference.
 * ToggleVibration subscribes or unsubscribes all six handlers together. _vibrationEnabled records
 * which of those states is active, so OnEnable, OnDisable and the IsVibrationEnabled setter call
 * it only on a change and never subscribe twice. The two rocket-hit vibrations are rate-limited by
 * a timer advanced in Update.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Entities;
using Selbevex.Scripts.Utilities;
using UnityEngine;

namespace Selbevex.Scripts.Controllers
{
    public class VibrationController : MonoBehaviour
    {
        /// <summary>
        /// Whether the handlers are subscribed right now. This can differ from the saved
        /// preference, for example while the component is disabled.
        /// </summary>
        private bool _vibrationEnabled;
        private float _secondsSinceLastVibration;
        /// <summary>
        /// Minimum seconds between the two rocket-hit vibrations, checked against
        /// _secondsSinceLastVibration.
        /// </summary>
        private float _vibrationIntervals = 5f;
        
        public bool IsVibrationEnabled
        {
            // Defaults to true when no value has been saved.
            get => ObscuredPrefs.GetBool("Vibration", true);
            set { 
                ObscuredPrefs.SetBool("Vibration", value);
                // Saves the preference, then subscribes or unsubscribes at once, whether or not
                // the component is enabled.
                if (!value && _vibrationEnabled)
                {
                    ToggleVibration(false);
                }
                else if (value && !_vibrationEnabled)
                {
                    ToggleVibration(true);
                }
            }
        }
        
        private void OnEnable()
        {
            if (IsVibrationEnabled && !_vibrationEnabled)
            {
                ToggleVibration(true);
            }
        }

        private void OnDisable()
        {
            if (_vibrationEnabled)
            {
                ToggleVibration(false);
            }
        }

        private void Update()
        {
            _secondsSinceLastVibration += Time.deltaTime;
        }

        private void OnRocketHitTrail()
        {
            // Strict comparison. For example, a hit 3 seconds after the last rocket-hit vibration
            // is ignored, while one at 5.2 seconds vibrates and resets the timer.
            if (_secondsSinceLastVibration > _vibrationIntervals)
            {
                Vibrator.Vibrate(750, Vibrator.Intensity.Default);
                _secondsSinceLastVibration = 0;
            }
        }

        private void OnGameStopped(bool isPaused)
        {
            Vibrator.Vibrate(750, Vibrator.Intensity.Default);
        }

        private void OnEnemyEliminated(Enemy enemy, bool isForce)
        {
            if (isForce) return;
            StartCoroutine(EnemyExplosion());
        }

        IEnumerator EnemyExplosion()
        {
            for (int i = 0; i < 3; i++)
            {
                yield return new WaitForSecondsRealtime(0.15f);
                // Integer Random.Range excludes its upper bound, so each pulse lasts 100 to 199 ms
                // with an intensity cast from 0 to 3.
                Vibrator.Vibrate(UnityEngine.Random.Range(100, 200), (Vibrator.Intensity)UnityEngine.Random.Range(0, 4));
            }
        }

        private void OnRocketHitPlayer()
        {
            if (_secondsSinceLastVibration > _vibrationIntervals)
            {
                // Fury mode uses a 150 ms pulse instead of 750 ms.
                Vibrator.Vibrate(Game.Instance.GameSceneController.FuryMode ? 150 : 750, Vibrator.Intensity.Default);
                _secondsSinceLastVibration = 0;
            }
        }

        private void FuryModeDeactivated(int rocketExplosionCount)
        {
            Vibrator.Vibrate(375, Vibrator.Intensity.Normal);
        }

        private void OnFuryModeActivated(FuryData furyData)
        {
            Vibrator.Vibrate(750, Vibrator.Intensity.Default);
        }

        //turn on or off vibrations
        private void ToggleVibration(bool enable)
        {
            _vibrationEnabled = enable;
            if (enable)
            {
                GameSceneController.FuryModeActivated += OnFuryModeActivated;
                GameSceneController.FuryModeDeactivated += FuryModeDeactivated;
                // The only instance event here, so Game.Instance and its controllers must exist
                // whenever vibration is enabled.
                Game.Instance.GameSceneController.ProjectileController.RocketHitPlayer += OnRocketHitPlayer;
                GameSceneController.GameStopped += OnGameStopped;
                GameSceneController.RocketHitTrail += OnRocketHitTrail;
                Enemy.EnemyEliminated += OnEnemyEliminated;
            }
            else
            {
                GameSceneController.FuryModeActivated -= OnFuryModeActivated;
                GameSceneController.FuryModeDeactivated -= FuryModeDeactivated;
                // During teardown the Game or its controllers may already be gone. The static
                // events need no such check.
                if(Game.Instance != null && Game.Instance.GameSceneController != null && Game.Instance.GameSceneController.ProjectileController != null)
                {
                    Game.Instance.GameSceneController.ProjectileController.RocketHitPlayer -= OnRocketHitPlayer;
                }
                GameSceneController.GameStopped -= OnGameStopped;
                GameSceneController.RocketHitTrail -= OnRocketHitTrail;
                Enemy.EnemyEliminated -= OnEnemyEliminated;
            }
        }
    }
}
