/*
 * Keeps a text showing the player's gold: it fills the text on enable and refreshes it on each
 * Game.CurrencyChanged while enabled.
 */
using Selbevex.Scripts.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace Selbevex.Scripts.Views
{
    public class CurrencyOverlay : MonoBehaviour
    {
        [SerializeField] private Text CurrencyText;

        private void OnEnable()
        {
            Game.Instance.CurrencyChanged += OnCurrencyChanged;
            CurrencyText.text = Game.Instance.PlayerData.Gold.ToString();
        }

        private void OnDisable()
        {
            // Guards against Game.Instance already being null when this is disabled.
            if (Game.Instance != null)
            {
                Game.Instance.CurrencyChanged -= OnCurrencyChanged;
            }
        }
        
        private void OnCurrencyChanged()
        {
            CurrencyText.text = Game.Instance.PlayerData.Gold.ToString();
        }
    }
}
