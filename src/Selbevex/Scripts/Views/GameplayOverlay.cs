/*
 * Drives the in-game HUD: score or progress text, timer, fury circle, magnet and shield
 * indicators, and pooled floating "+N" score popups. While enabled it listens to static events
 * from GameSceneController, ChallengeController, FuryCircleTrigger and Rocket. OnGameStart picks
 * the handlers and timer coroutine for the mode, OnGameStopped and OnGameResumed pause and restart
 * the time-trial countdown, and OnGameOver detaches those handlers and stops the timer. Fury mode
 * arrives through IFuryModeHandler, which swaps the circle's look and turns on a hit counter that
 * Endless rocket explosions increment.
 */
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Entities;
using Selbevex.Scripts.Interfaces;
using Selbevex.Scripts.Managers;
using Selbevex.Scripts.Utilities;
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace Selbevex.Scripts.Views
{
    public class GameplayOverlay : PanPlaneObject, IFuryModeHandler
    {
        /// <summary>
        /// Raised by CountDown once the time-trial countdown has run out, and only if something has
        /// subscribed.
        /// </summary>
        public static event Action CountDownIsOver;

        [SerializeField] private Image _furyPulse;
        [SerializeField] private Image _furyFill;
        [SerializeField] private Image _furyCircle;
        [SerializeField] private Image _furyBorder;
        [SerializeField] private Image _furyVignette;
        [SerializeField] private Text _scoreText;
        [SerializeField] private Text _timerText;
        [SerializeField] private Text _furyMultiplierText;
        [SerializeField] private Transform _furyParent;
        [SerializeField] private Transform _furyTextContainer;

        [SerializeField] private Transform _floatingTextHolder;
        [SerializeField] private GameObject _floatingTextPrefab;

        [SerializeField] private GameObject _magnetIndicator;
        [SerializeField] private GameObject _shieldIndicator;

        [SerializeField] private AnimationCurve _floatingTextAnimCurve;
        [SerializeField] private AnimationCurve _floatingTextAlphaCurve;

        /// <summary>
        /// Write-only: setting it updates the multiplier label and starts a punch scale on the text
        /// container unless one is already running. The tween clears its own field on completion,
        /// so sets within the same 0.25 s change the text without restarting the punch.
        /// </summary>
        private string FuryMultiplierText
        {
            set
            {
                _furyMultiplierText.text = value;

                if(_furyPunchTween == null)
                {
                    _furyPunchTween = LeanTween.scale(_furyTextContainer.gameObject, Vector3.one * 1.5f, 0.25f)
                        .setEasePunch()
                        .setOnComplete(() => _furyPunchTween = null);
                }
            }
        }

        [SerializeField] private Image _magnetIndicatorImage;

        /// <summary>
        /// True only between OnFuryModeEnter and OnFuryModeExit; while true, Endless explosions
        /// increment _furyHitCounter, which entry seeds from FuryCombo.
        /// </summary>
        private bool _isFuryCounterEnabled;
        private int _furyHitCounter;

        /// <summary>
        /// Handle of the running CountUp or CountDown, kept so pause and game over can stop it.
        /// </summary>
        private Coroutine _timerCoroutine;

        private LTDescr _furyPunchTween;

        protected override void Awake()
        {
            base.Awake();
            // Pre-creates 20 popup instances under the holder, so FloatingTextCoroutine draws them
            // from the pool.
            PoolManager.WarmPool(_floatingTextPrefab, 20, _floatingTextHolder);
        }

        private void OnEnable()
        {
            FuryCircleTrigger.ValueChanged += OnFuryCircleValueChanged;
            ChallengeController.GameOver += OnGameOver;

            GameSceneController.GameStarted += OnGameStart;
            GameSceneController.GameStopped += OnGameStopped;
            GameSceneController.GameResumed += OnGameResumed;

            GameSceneController.MagnetEffectStarted += OnMagnetEffectStarted;
            GameSceneController.MagnetEffectEnded += OnMagnetEffectEnded;
            GameSceneController.ShieldEffectStarted += OnShieldEffectStarted;
            GameSceneController.ShieldEffectEnded += OnShieldEffectEnded;

            Rocket.Exploded += OnRocketExploded;

            // Hides the timer group, score, fury border and vignette until OnGameStart or fury
            // mode turns them on.
            _timerText.transform.parent.gameObject.SetActive(false);
            _scoreText.gameObject.SetActive(false);
            _furyBorder.gameObject.SetActive(false);
            _furyVignette.gameObject.SetActive(false);

            _isFuryCounterEnabled = false;
            _furyHitCounter = 0;
        }

        private void OnDisable()
        {
            FuryCircleTrigger.ValueChanged -= OnFuryCircleValueChanged;
            ChallengeController.GameOver -= OnGameOver;

            GameSceneController.GameStarted -= OnGameStart;
            GameSceneController.GameStopped -= OnGameStopped;
            GameSceneController.GameResumed-= OnGameResumed;

            GameSceneController.MagnetEffectStarted -= OnMagnetEffectStarted;
            GameSceneController.MagnetEffectEnded -= OnMagnetEffectEnded;
            GameSceneController.ShieldEffectStarted -= OnShieldEffectStarted;
            GameSceneController.ShieldEffectEnded -= OnShieldEffectEnded;

            Rocket.Exploded -= OnRocketExploded;

            // Also detaches the mode-specific handlers added by OnGameStart or ContinueCounting,
            // in case the overlay is disabled before OnGameOver runs.
            Game.Instance.ScoreChanged -= OnScoreChanged;
            ChallengeController.RocketExploded -= OnRocketExploded;
            ChallengeController.FuryGained -= OnFuryGained;
            ChallengeController.EnemyEliminated -= OnEnemyEliminated;

            _isFuryCounterEnabled = false;
            _furyHitCounter = 0;
        }

        private void Update()
        {
        }

        private void OnMagnetEffectStarted() => _magnetIndicator.SetActive(true);
        private void OnMagnetEffectEnded() => _magnetIndicator.SetActive(false);

        private void OnShieldEffectEnded() => _shieldIndicator.SetActive(false);
        private void OnShieldEffectStarted() => _shieldIndicator.SetActive(true);

        /// <summary>
        /// Endless only. The popup score scales with distance from the player: distance over the
        /// camera's half-width (orthographicSize × aspect) picks a value between half and full
        /// rocket score, then FuryCombo is added. Example: Score 100, half-width 10, distance 5
        /// gives Lerp(50, 100, 0.5) = 75, plus combo 2 = "+77". Mathf.Lerp clamps t, so explosions
        /// beyond the half-width get the full score.
        /// </summary>
        private void OnRocketExploded(Rocket rocket, Vector2 pos, int depth)
        {
            if (Game.Instance.Mode != GameMode.Endless)
                return;

            if (_isFuryCounterEnabled)
            {
                _furyHitCounter++;
                FuryMultiplierText = $"x{_furyHitCounter}";
            }

            if (depth >= 0)
            {
                float dist = Vector3.Distance(pos, Game.Instance.GameSceneController.PlayerCarrier.transform.position);

                float distReal = Game.Instance.GameSceneController.CameraController.PlayerCamera.orthographicSize * Game.Instance.GameSceneController.CameraController.PlayerCamera.aspect;
                int finalScore = (int)Mathf.Lerp(rocket.Score * 0.5f, rocket.Score, dist / distReal) + Game.Instance.GameSceneController.FuryCombo;

                string text = "+" + finalScore;

                if (finalScore > 0)
                {
                    // Runs on CoroutineController's instance rather than this component, so the
                    // popup coroutine does not live on the overlay.
                    CoroutineController.Instance.StartCoroutine(FloatingTextCoroutine(pos, text, 0.75f, _floatingTextAnimCurve, _floatingTextAlphaCurve));
                }
            }
        }

        /// <summary>
        /// Spawns a pooled text, grows its font from 0 to 36 along sizeCurve and fades it by
        /// alphaCurve over duration. It rises 50 pixels, converted to world units via the UI
        /// camera, during the first half only (Min(1, 2t)). With 0.75 s the rise ends at 0.375 s.
        /// Afterwards it returns the object to the pool.
        /// </summary>
        private IEnumerator FloatingTextCoroutine(Vector2 pos, string text, float duration, AnimationCurve sizeCurve, AnimationCurve alphaCurve)
        {
            GameObject go = PoolManager.SpawnObject(_floatingTextPrefab, pos, Quaternion.identity);
            go.transform.localScale = Vector3.one;

            float timer = 0f;

            int startSize = 0;
            int endSize = 36;

            Text textObj = go.GetComponent<Text>();
            textObj.text = text;
            textObj.fontSize = startSize;


            Camera camera = Game.Instance.GameSceneController.CameraController.UiCamera;

            Vector2 startPos = pos;
            Vector2 endPos = pos + Vector2.up * camera.PixelsToWorldUnits(50);

            // Clamp holds the curve's last key value if that key sits before the sampled t.
            sizeCurve.postWrapMode = WrapMode.Clamp;
            Color textColor = textObj.color;
           
            while (timer < duration)
            {
                float t = timer / duration;

                textColor.a = alphaCurve.Evaluate(t);
                textObj.color = textColor;
                textObj.fontSize = (int)Mathf.Lerp(startSize, endSize, sizeCurve.Evaluate(t));
                go.transform.position = Vector2.Lerp(startPos, endPos, Mathf.Min(1f, 2f * t));

                // timer advances after the yield, so the first frame uses t = 0 and the loop exits
                // before t reaches 1.
                yield return null;
                timer += Time.deltaTime;
            }

            PoolManager.ReleaseObject(go);
        }

        private void OnEnemyEliminated(int count)
        {
            // Progress shown as "eliminated/required", e.g. "3/10"; the Fury and Waves handlers
            // below use the same count/target format.
            _scoreText.text = $"{count}/{Game.Instance.ChallengeController.RequiredEnemyEliminationCount}";
        }

        private void OnFuryGained(int count)
        {
            _scoreText.text = $"{count}/{Game.Instance.ChallengeController.RequiredFuryAmount}";
        }

        private void OnScoreChanged(int score)
        { 
            _scoreText.text = $"{score}";
        }

        private void OnRocketExploded(int destroyedRocketCount, int targetCount)
        {
            _scoreText.text = destroyedRocketCount.ToString() + "/" + targetCount.ToString();
        }

        /// <summary>
        /// fillRate is used as a 0–1 fraction; the fill gets half the circle's alpha. Example: 0.6
        /// gives fill alpha 0.3, circle alpha 0.6 and fill amount 0.6.
        /// </summary>
        private void OnFuryCircleValueChanged(float fillRate)
        {
            _furyFill.color = new Color(_furyFill.color.r, _furyFill.color.g, _furyFill.color.b, fillRate * 0.5f);
            _furyCircle.color = new Color(_furyCircle.color.r, _furyCircle.color.g, _furyCircle.color.b, fillRate);

            _furyCircle.fillAmount = fillRate;
        }

        /// <summary>
        /// Resets the hit counter and shows an empty multiplier label, then picks the display and
        /// subscriptions for the mode. Each case's subscription is removed again in OnGameOver and
        /// OnDisable.
        /// </summary>
        private void OnGameStart(GameMode gameMode, bool playerReset)
        {
            _furyHitCounter = 0;
            _furyMultiplierText.gameObject.SetActive(true);
            _furyMultiplierText.text = string.Empty;

            // Indexed by Game.Instance.Mode, not by the gameMode argument.
            int roundLevel = Game.Instance.PlayerData.ChallengeLevels[Game.Instance.Mode];

            switch (gameMode)
            {
                case GameMode.Endless:
                    Game.Instance.ScoreChanged += OnScoreChanged;
                    _scoreText.gameObject.SetActive(true);
                    _scoreText.text = $"0";

                    // Endless counts elapsed time up from zero; this coroutine is not stopped by
                    // OnGameStopped.
                    _timerCoroutine = StartCoroutine(CountUp(0f));
                    break;

                case GameMode.TimeTrial:
                    _timerText.transform.parent.gameObject.SetActive(true);
                    // Countdown length grows with the square root of the challenge level: level 4
                    // gives 5 + 2 × 5 = 15 seconds.
                    _timerCoroutine = StartCoroutine(CountDown(5f + Mathf.Sqrt(roundLevel) * 5f));
                    break;

                case GameMode.Waves:
                    _scoreText.gameObject.SetActive(true);
                    ChallengeController.RocketExploded += OnRocketExploded;
                    _scoreText.text = $"0/{Game.Instance.ChallengeController.WaveMaxRocketCount}";
                    break;
                case GameMode.Fury:
                    _scoreText.gameObject.SetActive(true);
                    ChallengeController.FuryGained += OnFuryGained;
                    _scoreText.text = $"0/{Game.Instance.ChallengeController.RequiredFuryAmount}";
                    // Fury mode tracks fury through the score text, so the multiplier label is
                    // hidden.
                    _furyMultiplierText.gameObject.SetActive(false);
                    break;
                case GameMode.Enemies:
                    _scoreText.gameObject.SetActive(true);
                    ChallengeController.EnemyEliminated += OnEnemyEliminated;
                    _scoreText.text = $"0/{Game.Instance.ChallengeController.RequiredEnemyEliminationCount}";
                    break;
            }
        }

        /// <summary>
        /// Only the time-trial countdown is stopped on pause; ContinueCounting starts a new one on
        /// resume.
        /// </summary>
        private void OnGameStopped(bool isStopped)
        {
            if (isStopped && Game.Instance.Mode == GameMode.TimeTrial)
            {
                StopCoroutine(_timerCoroutine);
            }
        }

        private void OnGameResumed()
        {
            ContinueCounting();
        }

        /// <summary>
        /// Shows the timer group, then re-adds the handler for the current mode and sets which of
        /// timer and score is visible. It finally empties the fury circle.
        /// </summary>
        private void ContinueCounting()
        {
            _timerText.transform.parent.gameObject.SetActive(true);

            switch (Game.Instance.Mode)
            {
                case GameMode.Endless:
                    Game.Instance.ScoreChanged += OnScoreChanged;
                    _scoreText.gameObject.SetActive(true);
                    _timerText.transform.parent.gameObject.SetActive(false);
                    break;

                case GameMode.TimeTrial:
                    // The label holds remaining seconds formatted "00", so the new countdown
                    // starts from the shown whole second, e.g. "07" gives 7.
                    _timerCoroutine = StartCoroutine(CountDown(float.Parse(_timerText.text)));
                    _timerText.transform.parent.gameObject.SetActive(true);
                    _scoreText.gameObject.SetActive(false);
                    break;

                case GameMode.Waves:
                    ChallengeController.RocketExploded += OnRocketExploded;
                    _scoreText.gameObject.SetActive(true);
                    _timerText.transform.parent.gameObject.SetActive(false);
                    break;
                case GameMode.Fury:
                    ChallengeController.FuryGained += OnFuryGained;
                    _scoreText.gameObject.SetActive(true);
                    _timerText.transform.parent.gameObject.SetActive(false);
                    break;
                case GameMode.Enemies:
                    ChallengeController.EnemyEliminated += OnEnemyEliminated;
                    _scoreText.gameObject.SetActive(true);
                    _timerText.transform.parent.gameObject.SetActive(false);
                    break;
            }

            OnFuryCircleValueChanged(0f);
        }

        /// <summary>
        /// Drops every mode-specific subscription, since unsubscribing a handler that was never
        /// added has no effect. It stops the timer if one runs and empties the fury circle.
        /// </summary>
        private void OnGameOver(bool successful)
        {
            Game.Instance.ScoreChanged -= OnScoreChanged;

            ChallengeController.RocketExploded -= OnRocketExploded;
            ChallengeController.FuryGained -= OnFuryGained;
            ChallengeController.EnemyEliminated -= OnEnemyEliminated;

            if (_timerCoroutine != null)
            {
                StopCoroutine(_timerCoroutine);
                _timerCoroutine = null;
            }

            OnFuryCircleValueChanged(0f);
        }

        /// <summary>
        /// Shows the time, then lowers it by one each second, scaled by game time through
        /// WaitForSeconds, until it is zero or below. A fractional start such as 12.07 keeps its
        /// fraction and needs 13 steps. Then raises CountDownIsOver.
        /// </summary>
        private IEnumerator CountDown(float time)
        {
            _timerText.text = time.ToString("00");

            while(time> 0)
            {
                yield return new WaitForSeconds(1f);

                time--;
                _timerText.text = time.ToString("00");
            }
            
            if(CountDownIsOver != null)
            {
                CountDownIsOver();
            }
        }

        /// <summary>
        /// Runs until stopped, adding one per second and showing the value with two decimals.
        /// </summary>
        private IEnumerator CountUp(float time)
        {
            
            while(true)
            {
                _timerText.text = time.ToString("F2");
                yield return new WaitForSeconds(1f);

                time++;
            }
        }

        /// <summary>
        /// Starts a one-shot pulse, colours the border from furyData and shows the border and white
        /// vignette. The circle drains counterclockwise with a half-transparent green fill. The
        /// fury group shrinks by 1 / FuryModeScaleRate over 0.5 s, which OnFuryModeExit undoes by
        /// scaling by the same rate. The counter is seeded from FuryCombo and shown.
        /// </summary>
        public void OnFuryModeEnter(FuryData furyData)
        {
            CoroutineController.Instance.StartCoroutine(FuryCirclePulse(0.5f, 10f));

            _furyBorder.color = furyData.BorderColor;
            _furyVignette.color = new Color(1f, 1f, 1f, 1f);

            _furyBorder.gameObject.SetActive(true);
            _furyVignette.gameObject.SetActive(true);

            _furyCircle.fillClockwise = false;
            _furyFill.color = new Color(Color.green.r, Color.green.g, Color.green.b, 0.5f);

            LeanTween.scale(_furyParent.gameObject, _furyParent.localScale * (1f / Game.Instance.GameSceneController.FuryModeScaleRate), 0.5f);

            _furyTextContainer.gameObject.SetActive(true);
            _isFuryCounterEnabled = true;
            _furyHitCounter = Game.Instance.GameSceneController.FuryCombo;

            FuryMultiplierText = $"x{_furyHitCounter}";
        }

        /// <summary>
        /// Reverses OnFuryModeEnter: hides border and vignette, fills the circle clockwise again
        /// and sets the fill to fully transparent red. It scales the group back up, then clears and
        /// turns off the hit counter.
        /// </summary>
        public void OnFuryModeExit(int rocketExplosionCount)
        {
            _furyBorder.gameObject.SetActive(false);
            _furyVignette.gameObject.SetActive(false);

            _furyCircle.fillClockwise = true;
            _furyFill.color = new Color(Color.red.r, Color.red.g, Color.red.b, 0f);

            LeanTween.scale(_furyParent.gameObject, _furyParent.localScale * Game.Instance.GameSceneController.FuryModeScaleRate, 0.5f);
            _furyTextContainer.gameObject.SetActive(false);

            _furyMultiplierText.text = string.Empty;
            _isFuryCounterEnabled = false;
            _furyHitCounter = 0;
        }

        /// <summary>
        /// Eases t by sin(t·π/2), fast at first and slowing at the end. The pulse grows from 1 to
        /// maxScale while fading from opaque to clear. At the end it is left at scale 0 and alpha 0
        /// so it stays hidden.
        /// </summary>
        private IEnumerator FuryCirclePulse(float duration, float maxScale)
        {
            float timer = 0;

            while (timer < duration)
            {
                float t = timer / duration;

                t = Mathf.Sin(t * Mathf.PI * 0.5f);
                float alpha = Mathf.Lerp(1f, 0f, t);
                float scale = Mathf.Lerp(1f, maxScale, t);

                _furyPulse.transform.localScale = new Vector3(scale, scale, 1f);
                _furyPulse.color = new Color(1f, 1f, 1f, alpha);

                yield return null;
                timer += Time.deltaTime;
            }

            _furyPulse.transform.localScale = new Vector3(0, 0, 1f);
            _furyPulse.color = new Color(1f, 1f, 1f, 0f);
        }
    }
}
