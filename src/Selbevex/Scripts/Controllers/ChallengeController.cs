/*
 * Tracks one challenge run's progress and decides when it ends, reporting through static events.
 * StartChallenge resets the counters for a mode, and the handlers for rocket explosions, fury
 * activations, enemy eliminations and the countdown each count only in their own mode while the
 * game is playing. They call Finish(true) once the level's goal is met, while Fail ends the run
 * with false. Finish raises GameOver at most once per run because _running guards it, and every
 * goal scales with the mode's saved level.
 */
using System;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Entities;
using Selbevex.Scripts.Views;
using UnityEngine;

namespace Selbevex.Scripts.Controllers
{
    public class ChallengeController : MonoBehaviour
    {
        public static event Action<bool> GameOver;
        public static event Action<int, int> RocketExploded;
        public static event Action<int> FuryGained;
        public static event Action<int> EnemyEliminated;

        [SerializeField] private int _rewardPerLevel = 20;
        // Indexed by GameMode.
        [SerializeField] private Sprite[] _challengeSprites;

        private GameMode _mode;
        private bool _running;
        private int _furyCount;
        private int _eliminatedEnemyCount;

        /// <summary>
        /// Read from saved data on each access, so once Game raises the level after a success,
        /// every goal below reflects the next level.
        /// </summary>
        public int Level => Game.Instance.PlayerData.ChallengeLevels[_mode];
        public int RocketsDestroyed { get; private set; }
        /// <summary>
        /// Level 1 needs 10 rockets, level 3 needs 20.
        /// </summary>
        public int WaveMaxRocketCount => 10 + 5 * (Level - 1);
        /// <summary>
        /// Integer division: levels 1, 2, 3, 4 need 1, 2, 2, 3.
        /// </summary>
        public int RequiredFuryAmount => 1 + Level / 2;
        public int RequiredEnemyEliminationCount => 1 + Level / 2;
        public int Reward => _rewardPerLevel * Level;
        /// <summary>
        /// Null when there is no sprite array or it has no entry for this mode.
        /// </summary>
        public Sprite ChallengeSprite => _challengeSprites != null && (int) _mode < _challengeSprites.Length ? _challengeSprites[(int) _mode] : null;

        /// <summary>
        /// Both conditions are needed: _running stops counting after Finish, and the status check
        /// stops it while the game is paused on the continue popup.
        /// </summary>
        private bool IsPlaying => _running && Game.Instance.Status == GameStatus.Playing;

        private void Awake()
        {
            // These are static events that keep a reference to the handler, so OnDestroy must
            // remove each one.
            Rocket.Exploded += OnRocketExploded;
            GameSceneController.FuryModeActivated += OnFuryModeActivated;
            GameSceneController.FuryModeDeactivated += OnFuryModeDeactivated;
            Enemy.EnemyEliminated += OnEnemyEliminated;
            GameplayOverlay.CountDownIsOver += OnCountDownIsOver;
        }

        private void OnDestroy()
        {
            Rocket.Exploded -= OnRocketExploded;
            GameSceneController.FuryModeActivated -= OnFuryModeActivated;
            GameSceneController.FuryModeDeactivated -= OnFuryModeDeactivated;
            Enemy.EnemyEliminated -= OnEnemyEliminated;
            GameplayOverlay.CountDownIsOver -= OnCountDownIsOver;
        }

        public void StartChallenge(GameMode mode)
        {
            _mode = mode;
            _running = true;
            RocketsDestroyed = 0;
            _furyCount = 0;
            _eliminatedEnemyCount = 0;
        }

        // The run ends for good after a hit (every mode; Endless has no success rule).
        public void Fail()
        {
            Finish(false);
        }

        private void Finish(bool success)
        {
            // Later successes or failures after the run has ended are ignored, so GameOver is
            // never raised twice for one run.
            if (!_running)
            {
                return;
            }

            _running = false;
            GameOver?.Invoke(success);
        }

        // Waves: every rocket of the wave destroyed. Arcade (no stated goal): as many rockets destroyed as a wave holds.
        private void OnRocketExploded(Rocket rocket, Vector2 position, int depth)
        {
            if (!IsPlaying || (_mode != GameMode.Waves && _mode != GameMode.Arcade))
            {
                return;
            }

            RocketsDestroyed++;
            // Listeners receive progress as destroyed count and goal.
            RocketExploded?.Invoke(RocketsDestroyed, WaveMaxRocketCount);
            if (RocketsDestroyed >= WaveMaxRocketCount)
            {
                Finish(true);
            }
        }

        private void OnFuryModeActivated(FuryData furyData)
        {
            if (!IsPlaying || _mode != GameMode.Fury)
            {
                return;
            }

            _furyCount++;
            FuryGained?.Invoke(_furyCount);
        }

        // The last required fury counts once it has run its course.
        private void OnFuryModeDeactivated(int rocketExplosionCount)
        {
            if (IsPlaying && _mode == GameMode.Fury && _furyCount >= RequiredFuryAmount)
            {
                Finish(true);
            }
        }

        private void OnEnemyEliminated(Enemy enemy, bool isForce)
        {
            if (!IsPlaying || _mode != GameMode.Enemies)
            {
                return;
            }

            _eliminatedEnemyCount++;
            EnemyEliminated?.Invoke(_eliminatedEnemyCount);
            // Level 3 needs 2 eliminations, so the second one ends the run.
            if (_eliminatedEnemyCount >= RequiredEnemyEliminationCount)
            {
                Finish(true);
            }
        }

        private void OnCountDownIsOver()
        {
            // TimeTrial succeeds when the countdown ends while still playing; a hit before that
            // leads to Fail.
            if (IsPlaying && _mode == GameMode.TimeTrial)
            {
                Finish(true);
            }
        }
    }
}
