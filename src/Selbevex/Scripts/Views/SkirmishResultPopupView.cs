/*
 * Shows the end-of-run score popup and animates it in and out. OnEnable writes Score and BestScore
 * into the texts, so callers must set both fields before the view is activated. The opening
 * coroutine slides header items down and footer items up into place while scaling Content from
 * zero. One second after that, it starts CheckForAchievement, which flags a new high score and
 * shows each newly affordable ship once. The buttons hand control to UIController.ChangeView.
 */
using System.Collections;
using System.Collections.Generic;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Views;
using Random = System.Random;


namespace Selbevex.Scripts.Views
{
	public class SkirmishResultPopupView : BaseView
	{
		[HideInInspector] public int Score;
		[HideInInspector] public int BestScore;

		[SerializeField] private Text _scoreText;
		[SerializeField] private Text _bestScoreText;
		[SerializeField] private GameObject _achievedShipContainer;
		[SerializeField] private GameObject _newHighScoreTextGameObject;
		[SerializeField] private Image _achievedShipImage;

		/// <summary>
		/// Runs each time the view is activated, so the ship banner starts hidden and the texts
		/// show the values assigned just before.
		/// </summary>
		private void OnEnable()
		{
			_achievedShipContainer.SetActive(false);
			_scoreText.text = Score.ToString();
			_bestScoreText.text = BestScore.ToString();
		}

		/// <summary>
		/// The callback passed to ChangeView starts the endless game only after the view change has
		/// been processed, not right away.
		/// </summary>
		public void OnPlayButtonClicked()
		{
			Game.Instance.UIController.ChangeView(ContentType.None, null, () =>
			{
				Game.Instance.StartGame(GameMode.Endless);
			});
		}

		public void OnChallangesButtonClicked()
		{
			Game.Instance.UIController.ChangeView(ContentType.Challenges, null);
		}

		public void OnCustomizationButtonClicked()
		{
			Game.Instance.UIController.ChangeView(ContentType.Customization, null);
		}

		/// <summary>
		/// The resting positions are read from the items at the start, so they must already sit at
		/// their laid-out positions when the popup opens.
		/// </summary>
		protected override IEnumerator OpeningCoroutine()
		{
			float headerOffset = 300;
			float footerOffset = 350;
			float contentOffset = Game.Instance.UIController.Canvas.GetComponent<RectTransform>().sizeDelta.x;
			float duration = 0.3f;
			float timer = 0;

			Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
			Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();

			List<RectTransform> alphaSubjects = new List<RectTransform>();

			// Header items start headerOffset (300) units above their resting spot; both
			// dictionaries are keyed by the same transforms, so an item listed twice would make
			// Add throw.
			foreach (RectTransform rt in HeaderItems)
			{
				Vector3 pos = rt.anchoredPosition;
				targetPositions.Add(rt, pos);
				pos.y += headerOffset;
				initialPositions.Add(rt, pos);
				rt.anchoredPosition = pos;
			}

			// Footer items start one canvas width below their resting spot, taken from the canvas
			// RectTransform's sizeDelta.x.
			foreach (RectTransform rt in FooterItems)
			{
				Vector3 pos = rt.anchoredPosition;
				targetPositions.Add(rt, pos);
				pos.y -= contentOffset;
				initialPositions.Add(rt, pos);
				rt.anchoredPosition = pos;
			}

			while (timer < duration)
			{
				// Sine ease-out: at timer 0.15 of 0.3, t = 0.5 becomes sin(π/4) ≈ 0.707, so most
				// of the movement happens early.
				float t = timer / duration;
				t = Mathf.Sin(t * Mathf.PI * 0.5f);

				foreach (RectTransform item in initialPositions.Keys)
				{
					item.anchoredPosition = Vector3.Lerp(initialPositions[item], targetPositions[item], t);
				}

				foreach (var rt in Content)
				{
					rt.localScale = Vector2.one * Mathf.Lerp(0f, 1f, t);
				}

				yield return null;
				timer += Time.deltaTime;
			}

			// The loop can stop with t just below 1, so final scale and positions are written
			// exactly here.
			foreach (var rt in Content)
			{
				rt.localScale = Vector2.one;
			}

			foreach (RectTransform item in initialPositions.Keys)
			{
				item.anchoredPosition = targetPositions[item];
			}

			// Started on CoroutineController.Instance rather than this view, so the achievement
			// sequence follows that object's lifetime instead of this popup's.
			CoroutineController.DoAfterGivenTime(1f, () => { CoroutineController.Instance.StartCoroutine(CheckForAchievement()); });
		}

		/// <summary>
		/// Items are first snapped to their offset positions and then interpolated from resting to
		/// offset while Content shrinks to zero.
		/// </summary>
		protected override IEnumerator ClosingCoroutine()
		{
			float headerOffset = 300;
			float footerOffset = 350;
			float contentOffset = Game.Instance.UIController.Canvas.GetComponent<RectTransform>().sizeDelta.x;
			float duration = 0.3f;
			float timer = 0;

			Dictionary<RectTransform, Vector3> initialPositions = new Dictionary<RectTransform, Vector3>();
			Dictionary<RectTransform, Vector3> targetPositions = new Dictionary<RectTransform, Vector3>();

			List<RectTransform> alphaSubjects = new List<RectTransform>();

			foreach (RectTransform rt in HeaderItems)
			{
				Vector3 pos = rt.anchoredPosition;
				targetPositions.Add(rt, pos);
				pos.y += headerOffset;
				initialPositions.Add(rt, pos);
				rt.anchoredPosition = pos;
			}

			foreach (RectTransform rt in FooterItems)
			{
				Vector3 pos = rt.anchoredPosition;
				targetPositions.Add(rt, pos);
				pos.y -= contentOffset;
				initialPositions.Add(rt, pos);
				rt.anchoredPosition = pos;
			}

			while (timer < duration)
			{
				float t = timer / duration;
				t = Mathf.Sin(t * Mathf.PI * 0.5f);

				foreach (RectTransform item in initialPositions.Keys)
				{
					item.anchoredPosition = Vector3.Lerp(targetPositions[item], initialPositions[item], t);
				}

				foreach (var rt in Content)
				{
					rt.localScale = Vector2.one * Mathf.Lerp(1f, 0f, t);
				}

				yield return null;
				timer += Time.deltaTime;
			}

			foreach (var rt in Content)
			{
				rt.localScale = Vector2.zero;
			}

			// Resting positions are written back after the exit so the next OpeningCoroutine reads
			// correct targets instead of compounding offsets.
			foreach (RectTransform item in initialPositions.Keys)
			{
				item.anchoredPosition = targetPositions[item];
			}
		}

		/// <summary>
		/// Waits on each qualifying ship in turn, so several ships are shown one after another, not
		/// at once.
		/// </summary>
		private IEnumerator CheckForAchievement()
		{
			float duration = 2f;
			var animComplete = false;

			// Uses <=, so tying the best score also shows the new-high-score text.
			_newHighScoreTextGameObject.SetActive(BestScore <= Score);

			foreach (ShipData shipData in Singleton<AssetContainer>.Instance.AllShipPrefabs)
			{
				float timer = 0f;

				// A ship qualifies when it is still locked, affordable with current funds, and its
				// Id is not yet in NotificatedShips.
				if (!Game.Instance.PlayerData.IsShipUnlocked(shipData)
				    && Game.Instance.PlayerData.HasSufficientFunds(shipData.Price)
				    && !Game.Instance.PlayerData.NotificatedShips.Contains(shipData.Id))
				{
					_achievedShipContainer.SetActive(true);
					_achievedShipImage.sprite = shipData.Thumbnail;

					while (timer < 0.5f)
					{
						yield return null;
						timer += Time.deltaTime;
					}

					// The slide is a nested callback chain: down 300 over 0.8 s, hold for duration
					// (2 s), up 300 over 0.5 s, then set animComplete.
					LeanTween.moveLocalY(_achievedShipContainer, _achievedShipContainer.transform.localPosition.y - 300f, 0.8f).setEaseOutBack().setOnComplete(() =>
					{
						CoroutineController.DoAfterGivenTime(duration, () =>
						{
							LeanTween.moveLocalY(_achievedShipContainer, _achievedShipContainer.transform.localPosition.y + 300f, 0.5f).setEaseInBack().setOnComplete(() =>
							{
								animComplete = true;
							});
						});
					});

					// Blocks until the chain's last callback fires; the flag is then reset so the
					// next ship waits for its own animation.
					yield return new WaitWhile(() => !animComplete);

					animComplete = false;

					// Recording the Id keeps the ship from being shown again; Save after the loop
					// persists these additions.
					Game.Instance.PlayerData.NotificatedShips.Add(shipData.Id);
				}
			}

			Game.Instance.PlayerData.Save();
		}
	}
}
