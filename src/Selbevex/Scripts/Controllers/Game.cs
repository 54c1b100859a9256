/*
 * Runs a play session: it loads player data, starts games, keeps the score, and moves between
 * playing, paused and game-over states in answer to gameplay, popup and challenge events. A rocket
 * hitting the player pauses the game and shows the continue popup, where a watched rewarded ad
 * resumes play while a refused ad or an expired countdown fails the challenge.
 * ChallengeController.GameOver then stops the scene and shows either the endless result with best
 * score or the challenge result, raising the mode's level on success.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Controllers;
using Selbevex.Scripts.DataContainers;
using Selbevex.Scripts.Entities;
using Selbevex.Scripts.Managers;
using Selbevex.Scripts.Views;
using UnityEngine;
using Views;

namespace Selbevex.Scripts.Controllers
{
    public class Game : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so other objects can use it from their own Start onward.
        /// </summary>
        public static Game Instance { get; private set; }

        public UIController UIController;
        public GameSceneController GameSceneController;
        public ChallengeController ChallengeController;
        public IAPController IAPController;
        public AdController AdController;
        public VibrationController VibrationController;

        [SerializeField] private int _rocketPoolSize = 30;
        [SerializeField] private float _launcherSpawnRate = 6f;

        private int _score;

        public PlayerData PlayerData { get; private set; }
        public GameMode Mode { get; private set; }
        public GameStatus Status { get; private set; }

        public event Action<int> ScoreChanged;
        public event Action CurrencyChanged;

        private void Awake()
        {
            Instance = this;
            // Loaded before any handler below can read PlayerData.
            PlayerData = PlayerData.Load();

            Rocket.Exploded += OnRocketExploded;
            Coin.CoinCollected += AddGold;
            ChallengeResultPopupView.CoinCollected += AddGold;
            WatchAdPopupView.ContinueClicked += OnContinueClicked;
            WatchAdPopupView.CountdownFinished += OnCountdownFinished;
            ChallengeController.GameOver += OnChallengeOver;
            GameSceneController.GameResumed += OnGameResumed;
        }

        private void Start()
        {
            GameSceneController.ProjectileController.RocketHitPlayer += OnRocketHitPlayer;

            // A receipt stored earlier is revalidated on each launch.
            string receipt = ObscuredPrefs.GetString(IAPController.ReceiptPrefKey);
            if (!string.IsNullOrEmpty(receipt))
            {
                IAPController.ValidateSubscription(receipt);
            }

            UIController.ChangeViewInstant(ContentType.MainMenu);
        }

        private void OnDestroy()
        {
            Rocket.Exploded -= OnRocketExploded;
            Coin.CoinCollected -= AddGold;
            ChallengeResultPopupView.CoinCollected -= AddGold;
            WatchAdPopupView.ContinueClicked -= OnContinueClicked;
            WatchAdPopupView.CountdownFinished -= OnCountdownFinished;
            ChallengeController.GameOver -= OnChallengeOver;
            GameSceneController.GameResumed -= OnGameResumed;
        }

        public void SetGameMode(GameMode mode)
        {
            Mode = mode;
        }

        public void StartGame(GameMode mode, bool reset = true)
        {
            Mode = mode;
            // StartChallenge runs before WaveMaxRocketCount is read, so the rocket count uses the
            // new mode's level.
            Status = GameStatus.Playing;
            _score = 0;
            ChallengeController.StartChallenge(mode);
            GameSceneController.StartGame(mode, reset);

            var projectileController = GameSceneController.ProjectileController;
            projectileController.enabled = true;
            projectileController.Initialize(_rocketPoolSize, ChallengeController.WaveMaxRocketCount, _launcherSpawnRate,
                GameSceneController.PlayerCarrier, GameSceneController.CameraController.PlayerCamera);
        }

        public void AddGold(int amount)
        {
            // Zero is skipped, so no save or CurrencyChanged event happens for it.
            if (amount == 0)
            {
                return;
            }

            PlayerData.Gold += amount;
            PlayerData.Save();
            CurrencyChanged?.Invoke();
        }

        // The same value the gameplay overlay's floating text shows.
        private void OnRocketExploded(Rocket rocket, Vector2 position, int depth)
        {
            // Explosions outside play or with a negative depth add no score.
            if (Status != GameStatus.Playing || depth < 0)
            {
                return;
            }

            var camera = GameSceneController.CameraController.PlayerCamera;
            float distance = Vector3.Distance(position, GameSceneController.PlayerCarrier.transform.position);
            float screenDistance = camera.orthographicSize * camera.aspect;
            // screenDistance is half the visible width; Mathf.Lerp clamps, so a rocket with Score
            // 100 half that far away scores 75 and one past the screen edge scores 100, plus
            // FuryCombo, truncated by the int cast.
            _score += (int) Mathf.Lerp(rocket.Score * 0.5f, rocket.Score, distance / screenDistance) + GameSceneController.FuryCombo;
            ScoreChanged?.Invoke(_score);
        }

        private void OnRocketHitPlayer()
        {
            // Hits while not playing or while the player is immune are ignored.
            if (Status != GameStatus.Playing || GameSceneController.PlayerCarrier.Immune)
            {
                return;
            }

            // Pausing first makes further hits return early; StopGame(true) is the paused stop
            // that keeps enemies alive.
            Status = GameStatus.Paused;
            GameSceneController.StopGame(true);
            UIController.WatchAdPopupView.ScoreText.text = _score.ToString();
            UIController.ChangeView(ContentType.WatchAd);
        }

        private void OnContinueClicked()
        {
            // Clicks that arrive after the game has left Paused are ignored.
            if (Status != GameStatus.Paused)
            {
                return;
            }

            AdController.ShowRewardedVideo(watched =>
            {
                // An unwatched ad ends the run as a failure, which leads through GameOver to
                // OnChallengeOver.
                if (!watched)
                {
                    ChallengeController.Fail();
                    return;
                }

                UIController.ChangeView(ContentType.None);
                GameSceneController.ResumeGame();
            });
        }

        private void OnGameResumed()
        {
            // Status returns to Playing only when the scene reports the resume, not when the ad
            // ends.
            Status = GameStatus.Playing;
        }

        private void OnCountdownFinished()
        {
            // The countdown fails the run only if no continue has resumed the game.
            if (Status == GameStatus.Paused)
            {
                ChallengeController.Fail();
            }
        }

        private void OnChallengeOver(bool success)
        {
            Status = GameStatus.GameOver;
            GameSceneController.StopGame(false);

            // Endless keeps the higher of the old best and this score, ignores success and never
            // changes a level.
            if (Mode == GameMode.Endless)
            {
                PlayerData.BestScore = Mathf.Max(PlayerData.BestScore, _score);
                PlayerData.Save();
                UIController.SkirmishResultPopupView.Score = _score;
                UIController.SkirmishResultPopupView.BestScore = PlayerData.BestScore;
                UIController.ChangeView(ContentType.SkirmishResult);
                return;
            }

            int reward = success ? ChallengeController.Reward : 0;
            if (success)
            {
                // The level rises before Init reads it, so the result view shows the new level.
                PlayerData.ChallengeLevels[Mode]++;
                PlayerData.Save();
            }

            UIController.ChallengesResultPopupView.Init(success, reward, PlayerData.ChallengeLevels[Mode], ChallengeController.ChallengeSprite);
            UIController.ChangeView(ContentType.ChallengeResult);
        }
    }
}
