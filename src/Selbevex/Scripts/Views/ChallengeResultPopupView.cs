/*
 * Shows the end-of-challenge popup. Init stores the outcome, reward, level and icon, and must run
 * before the view is enabled, because OnEnable resets the texts and calls ShowResult with whatever
 * Init last stored. On success the reward counts up into the shown coin balance and the level
 * numbers then slide past each other. On failure the failed styling appears and no countup runs.
 * After the opening animation, a coroutine announces each newly affordable ship and saves player
 * data. Disabling the view raises CoinCollected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Views;
using UnityEngine;
using UnityEngine.UI;
using Selbevex.Scripts.Utilities;

namespace Selbevex.Scripts.Views
{
    public class ChallengeResultPopupView : BaseView
    {
        /// <summary>
        /// Raised from OnDisable with the reward passed to Init, on every disable and for success
        /// or failure alike; this view never changes the gold value itself.
        /// </summary>
        public static event Action<int> CoinCollected;
        /// <summary>
        /// Raised once per showing: at the end of the countup on success, or at once from
        /// ShowResult on failure.
        /// </summary>
        public static event Action ScoreCountupFinished;

        [SerializeField] private Text _earnedCoinText;
        [SerializeField] private Text _coinBalanceText;
        [SerializeField] private Text _previousLevelText;
        [SerializeField] private Text _newLevelText;
        [SerializeField] private Text _challengeResultText;
        [SerializeField] private Image _challengeImage;
        [SerializeField] private Image _achievedShipImage;
        [SerializeField] private Image _crownImage;
        [SerializeField] private GameObject _achievedShipContainer;
        [SerializeField] private GameObject _wingContainer;
        [SerializeField] private GameObject _failedOrnamentContainer;
        [SerializeField] private GameObject _progressContainer;

        /// <summary>
        /// True from the start of StartCountingAnimation until the final balance is written; it
        /// stays false on failure, where no countup runs.
        /// </summary>
        public bool ScoreCountup => _scoreCountup;

        private int _earnedCoin;
        private int _coinBalance;
        private bool _isSuccessful;
        private bool _scoreCountup;

        private void OnEnable()
        {
            _achievedShipContainer.SetActive(false);
            // Resets the level swap to its resting layout. The old level sits at y -8 and the new
            // one waits 80 units below at -88. PlayNextLevelAnimation moves them to 90 and -8, so
            // without these resets a second showing would not animate.
            _previousLevelText.transform.localPosition = new Vector3(5f, -8f, 0f);
            _newLevelText.transform.localPosition = new Vector3(5f, -88f, 0f);
            _coinBalance = Game.Instance.PlayerData.Gold;
            _earnedCoinText.text = "0";
            _coinBalanceText.text = _coinBalance.ToString();
            ShowResult();
        }

        private void OnDisable()
        {
            CoinCollected?.Invoke(_earnedCoin);
        }

        /// <summary>
        /// Only stores values and sets texts; ShowResult uses them when the view is enabled.
        /// Example: success with nextLevel 5 shows 4 rolling over to 5, while failure shows 5 in
        /// both texts.
        /// </summary>
        public void Init(bool hasSucceed, int rewardAmount, int nextLevel, Sprite challengeSprite)
        {
            _isSuccessful = hasSucceed;
            _earnedCoin = rewardAmount;
            _newLevelText.text = nextLevel.ToString();
            _previousLevelText.text = hasSucceed ? (nextLevel-1).ToString() : nextLevel.ToString();
            _challengeImage.sprite = challengeSprite;
        }

        public void OnPlayButtonClicked()
        {
            // Hides every view and passes restarting the current mode as the callback of the view
            // change.
            Game.Instance.UIController.ChangeView(ContentType.None, null, () => Game.Instance.StartGame(Game.Instance.Mode, true));
        }
        
        public void OnMainMenuClicked()
        {
            Game.Instance.SetGameMode(GameMode.Endless);
            Game.Instance.UIController.ChangeView(ContentType.MainMenu);
        }

        public void OnCustomizationButtonClicked()
        {
            Game.Instance.UIController.ChangeView(ContentType.Customization);
        }

        private void ShowResult()
        {
            if (_isSuccessful)
            {
                _challengeResultText.text = "SUCCESSFUL";
                _challengeResultText.color = Color.cyan;
                _challengeImage.color = Color.cyan;
                _progressContainer.SetActive(true);
                _wingContainer.SetActive(true);
                _failedOrnamentContainer.SetActive(false);
                _earnedCoinText.gameObject.SetActive(true);
                // Countup length grows with the reward, and Mathf.Lerp clamps its factor to 0..1.
                // For example, 0 coins takes 0.6 s, 25 coins 0.8 s, and 50 or more 1 s.
                StartCoroutine(StartCountingAnimation(Mathf.Lerp(0.6f, 1f , _earnedCoin / 50f)));
            }
            else
            {
                _challengeResultText.text = "FAILED";
                _challengeResultText.color = new Color32(255, 51, 102, 255);
                _challengeImage.color = new Color32(255, 51, 102, 255);
                _crownImage.gameObject.SetActive(false);
                _progressContainer.SetActive(true);
                _earnedCoinText.gameObject.SetActive(false);
                _wingContainer.SetActive(false);
                _failedOrnamentContainer.SetActive(true);
                // No countup on failure, so the finished event is raised immediately to let
                // listeners continue.
                ScoreCountupFinished?.Invoke();
            }
        }

        private IEnumerator StartCountingAnimation(float duration)
        {
            _scoreCountup = true;
            float timer = 0;
            // origCount keeps the starting balance, so each frame shows the start plus the current
            // step rather than a running total.
            int origCount = _coinBalance;
            while (timer < duration)
            {
                // Cursor climbs from 0 toward the reward with elapsed time. For example, a 40-coin
                // reward lasts 0.92 s and shows +20 at about 0.46 s. The loop stops before timer
                // reaches duration, so the exact reward is written after it.
                var cursor = (int) Mathf.Lerp(0f, _earnedCoin, timer / duration);
                _earnedCoinText.text = $"+{cursor}";
                _coinBalanceText.text = (origCount + cursor).ToString();
                _coinBalance += cursor;

                yield return null;
                timer += Time.deltaTime;
            }
            _earnedCoinText.text = $"+{_earnedCoin}";
            _coinBalance = origCount + _earnedCoin;
            _coinBalanceText.text = _coinBalance.ToString();
            PlayNextLevelAnimation();
            _scoreCountup = false;
            ScoreCountupFinished?.Invoke();
        }
        
        private void PlayNextLevelAnimation()
        {
            // The old level rises to y 90 while the new one rises from -88 to 0 over 0.6 s. The
            // new one then dips to -16 and settles at -8, the spot where the old level started.
            LeanTween.moveLocalY(_previousLevelText.gameObject, 90f, 0.6f);
            LeanTween.moveLocalY(_newLevelText.gameObject, 0f, 0.6f).setOnComplete(() =>
            {
                LeanTween.moveLocalY(_newLevelText.gameObject, -16, 0.2f).setOnComplete(() =>
                {
                    LeanTween.moveLocalY(_newLevelText.gameObject, -8, 0.2f);
                });
            });
        }

        private IEnumerator CheckForAchievement()
        {
            float duration = 2f;
            bool animComplete = false;
            // Ships are checked in AllShipPrefabs order, one at a time. Each qualifying ship's
            // slide-down, hold and slide-up finishes before the next ship is checked.
            foreach (ShipData shipData in Singleton<AssetContainer>.Instance.AllShipPrefabs)
            {
                float timer = 0;
                // A ship is announced only if it is still locked, affordable with current gold and
                // not yet in NotificatedShips. Adding its Id afterwards keeps it from being
                // announced again while the list holds it.
                if(!Game.Instance.PlayerData.IsShipUnlocked(shipData) &&
                   Game.Instance.PlayerData.HasSufficientFunds(shipData.Price) && 
                   !Game.Instance.PlayerData.NotificatedShips.Contains(shipData.Id))
                {
                    _achievedShipContainer.SetActive(true);
                    _achievedShipImage.sprite = shipData.Thumbnail;
                    
                    // Wait for orginal position
                    while (timer < .5f)
                    {
                        yield return null;
                        timer += Time.deltaTime;
                    }

                    // Slides the banner 300 units down over 0.8 s and holds it for duration (2 s)
                    // via CoroutineController. It then slides 300 back up over 0.5 s, reading the
                    // position again so it returns to where it started.
                    LeanTween.moveLocalY(_achievedShipContainer, _achievedShipContainer.transform.localPosition.y - 300, 0.8f).setEaseOutBack().setOnComplete(() =>
                    {
                        CoroutineController.DoAfterGivenTime(duration, () =>
                        {
                            LeanTween.moveLocalY(_achievedShipContainer, _achievedShipContainer.transform.localPosition.y + 300, 0.5f).setEaseInBack().setOnComplete(() =>
                            {
                                animComplete = true;
                            });
                        });
                    });
                    
                    // animComplete is set only by the last tween callback, so this wait spans the
                    // whole sequence; resetting it makes the next ship wait too.
                    yield return new WaitWhile(() => !animComplete);
                    animComplete = false;
                    Game.Instance.PlayerData.NotificatedShips.Add(shipData.Id);
                }
            }
            Game.Instance.PlayerData.Save();
        }

        /// <summary>
        /// Snapshots each header and footer item's anchored position as its target and moves
        /// headers 300 up and footers 350 down. It then eases them back over 0.3 s while scaling
        /// Content from 0 to 1.
        /// </summary>
        protected override IEnumerator OpeningCoroutine()
        {
            float headerOffset = 300f;
            float footerOffset = 350f;
            float duration = .3f;
            float timer = 0;
            
            // An item listed in both HeaderItems and FooterItems would make Dictionary.Add throw
            // on the duplicate key.
            Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
            Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();
            List<RectTransform> alphaSubjects = new List<RectTransform>();
            
            foreach (RectTransform item in HeaderItems)
            {
                Vector2 target = item.anchoredPosition;
                targetPositions.Add(item, target);

                Vector2 initialPosition = target;
                initialPosition.y += headerOffset;
                initialPositions.Add(item, initialPosition);
                item.anchoredPosition = initialPosition;
            }

            foreach (RectTransform item in FooterItems)
            {
                Vector2 target = item.anchoredPosition;
                targetPositions.Add(item, target);

                Vector2 initialPosition = target;
                initialPosition.y -= footerOffset;
                initialPositions.Add(item, initialPosition);
                item.anchoredPosition = initialPosition;
            }
            
            while (timer < duration)
            {
                float t = timer/duration;
                // Sine ease-out: t 0.5 becomes sin(π/4) ≈ 0.71, so items move fast at first and
                // slow near the target.
                t = Mathf.Sin(t * Mathf.PI * 0.5f);
                
                foreach (RectTransform item in initialPositions.Keys)
                {
                    item.anchoredPosition = Vector3.Lerp(initialPositions[item], targetPositions[item], t);
                }

                foreach (RectTransform item in Content)
                {
                    item.localScale = Vector2.one * Mathf.Lerp(0, 1, t);
                }
                
                yield return null;
                timer += Time.deltaTime;
            }
            // The loop exits before t reaches 1, so scales and positions are snapped to their
            // exact end values here.
            foreach (RectTransform item in Content)
            {
                 item.localScale = Vector2.one;
            }
            
            foreach (RectTransform item in initialPositions.Keys)
            {
                item.anchoredPosition = targetPositions[item];
            }
            // One second after opening, the achievement check starts on
            // CoroutineController.Instance instead of this view, so that coroutine does not belong
            // to this popup.
            CoroutineController.DoAfterGivenTime( 1f, () => {CoroutineController.Instance.StartCoroutine(CheckForAchievement());});
        }

        /// <summary>
        /// Reverses the opening: positions are snapshotted as targets, items slide from there
        /// toward the same offsets, and Content shrinks to zero.
        /// </summary>
        protected override IEnumerator ClosingCoroutine()
        {
            float headerOffset = 300f;
            float footerOffset = 350f;
            float contentOffset = Game.Instance.UIController.Canvas.GetComponent<RectTransform>().sizeDelta.x;
            float duration = .3f;
            float timer = 0;
            
            Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
            Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();
            List<RectTransform> alphaSubjects = new List<RectTransform>();
            
            foreach (RectTransform item in HeaderItems)
            {
                Vector2 target = item.anchoredPosition;
                targetPositions.Add(item, target);

                Vector2 initialPosition = target;
                initialPosition.y += headerOffset;
                initialPositions.Add(item, initialPosition);
                // Items are parked at the offset here, but the first loop pass runs with t 0 and
                // puts them back on target before the first yield, so nothing jumps.
                item.anchoredPosition = initialPosition;
            }

            foreach (RectTransform item in FooterItems)
            {
                Vector2 target = item.anchoredPosition;
                targetPositions.Add(item, target);

                Vector2 initialPosition = target;
                initialPosition.y -= footerOffset;
                initialPositions.Add(item, initialPosition);
                item.anchoredPosition = initialPosition;
            }
            
            while (timer < duration)
            {
                float t = timer / duration;
                t = Mathf.Sin(t * Mathf.PI * 0.5f);
                
                foreach (RectTransform item in initialPositions.Keys)
                {
                    item.anchoredPosition = Vector3.Lerp(targetPositions[item], initialPositions[item], t);              
                }
                
                foreach (RectTransform item in Content)
                {
                    item.localScale = Vector2.one * Mathf.Lerp(1, 0, t);
                }
                
                yield return null;
                timer += Time.deltaTime;
            }

            foreach (RectTransform item in Content)
            {
                item.localScale = Vector2.zero;
            }
            
            // Resting positions are restored after the slide-out because the next OpeningCoroutine
            // reads the current anchored positions as its targets.
            foreach (RectTransform item in initialPositions.Keys)
            {
                item.anchoredPosition = targetPositions[item];
            }
        }
    }
}
