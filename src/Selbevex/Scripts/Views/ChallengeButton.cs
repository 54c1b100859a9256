/*
 * The level comes from PlayerData.ChallengeLevels by mode and is refreshed on every enable and
 * whenever a mode is set. A click asks the UI controller to change to ContentType.None and starts
 * the game only in that change's callback.
 */
using Selbevex.Scripts.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Views;

namespace Selbevex.Scripts.Views
{
    // A challenge of the challenges view: its name and the player's level in it; clicked, it starts a run of it.
    public class ChallengeButton : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _levelText;

        /// <summary>
        /// Holds the default GameMode until SetGameMode runs; an OnEnable before that shows the
        /// level for that default.
        /// </summary>
        private GameMode _gameMode;

        private void Awake()
        {
            _button.onClick.AddListener(OnClicked);
        }

        private void OnEnable()
        {
            ShowLevel();
        }

        public void SetGameMode(GameMode gameMode)
        {
            _gameMode = gameMode;
            // The name shown is the enum member's name in upper case.
            _nameText.text = gameMode.ToString().ToUpperInvariant();
            ShowLevel();
        }

        private void ShowLevel()
        {
            _levelText.text = "LEVEL " + Game.Instance.PlayerData.ChallengeLevels[_gameMode];
        }

        private void OnClicked()
        {
            // The run starts only after the view change completes, through its callback.
            Game.Instance.UIController.ChangeView(ContentType.None, null, () => Game.Instance.StartGame(_gameMode));
        }
    }
}
