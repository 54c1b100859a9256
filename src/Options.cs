/*
 * Drives an options menu whose gear button rotates open and slides the vibration toggle,
 * restore-purchase button and no-ads button out by fixed offsets with LeanTween, while a
 * semi-transparent backdrop behind them closes the menu when tapped. _isOptionsOn records whether
 * the menu is open. _isAnimationFinished blocks further toggles until the last tween of a run
 * completes. The vibration setting is read from and written back to the game's
 * VibrationController, and the purchase buttons hand off to IAPController. Whether the VIP, no-ads
 * and restore buttons are shown follows PlayerData's ads and VIP flags each time the object is
 * enabled.
 */
using Selbevex.Scripts.Controllers;
using UnityEngine;
using UnityEngine.UI;

public class Options : MonoBehaviour
{
    [SerializeField] private Button _vipButton;
    [SerializeField] private Button _optionsButton;
    [SerializeField] private Button _noAdsButton;
    [SerializeField] private Button _restorePurchaseButton;
    [SerializeField] private Toggle _vibrationToggle;
    [SerializeField] private RectTransform _optionsRaycastTargetButton;

    /// <summary>
    /// Gate for ToggleOptions: cleared when a toggle starts and set again only in the completion
    /// callback of that run's last tween, which is the vibration tween when ads are off and the
    /// no-ads tween when ads are on.
    /// </summary>
    private bool _isAnimationFinished;

    /// <summary>
    /// True while the menu is open; it flips at the end of every ToggleOptions call that gets past
    /// the gate.
    /// </summary>
    private bool _isOptionsOn;

    [SerializeField] private Sprite _vibrationOn;
    [SerializeField] private Sprite _vibrationOff;

    /// <summary>
    /// Local copy of VibrationController's setting; clicks flip this value rather than using the
    /// value the Toggle passes in.
    /// </summary>
    private bool _vibToggle;

    private void Awake()
    {
        _restorePurchaseButton.gameObject.SetActive(false);
        _vibToggle = Game.Instance.VibrationController.IsVibrationEnabled;
        _vibrationToggle.isOn = _vibToggle;
        // The toggle shows its state by swapping the Image sprite between the on and off sprites.
        _vibrationToggle.GetComponent<Image>().sprite = _vibrationToggle.isOn ? _vibrationOn : _vibrationOff;
    }

    private void Update()
    {

    }

    private void OnEnable()
    {
        // No-ads and restore are shown only to a player who still gets ads and is not VIP.
        _noAdsButton.gameObject.SetActive((bool)Game.Instance.PlayerData.IsAdsActive && !(bool)Game.Instance.PlayerData.IsVip);
        _restorePurchaseButton.gameObject.SetActive((bool)Game.Instance.PlayerData.IsAdsActive && !(bool)Game.Instance.PlayerData.IsVip);

        // If the menu was left open when the object was disabled, forcing the gate open lets
        // ToggleOptions run its close branch so the buttons slide back, and the flag is then reset
        // to closed.
        _isAnimationFinished = true;
        if (_isOptionsOn)
            ToggleOptions(_isOptionsOn);
        _isOptionsOn = false;

        _optionsRaycastTargetButton.gameObject.SetActive(false);

        _vipButton.gameObject.SetActive(!(bool)Game.Instance.PlayerData.IsVip);
    }

    public void OnOptionButtonClicked()
    {
        ToggleOptions(_isOptionsOn);
    }

    public void OnVibrationButtonClicked(bool toggle)
    {
        // While the menu is closed a click is rejected, and the Toggle is put back to the stored
        // state.
        if (!_isOptionsOn)
        {
            _vibrationToggle.isOn = _vibToggle;
            return;
        }

        _vibToggle = !_vibToggle;
        Game.Instance.VibrationController.IsVibrationEnabled = _vibToggle;
        _vibrationToggle.isOn = _vibToggle;
        _vibrationToggle.GetComponent<Image>().sprite = _vibToggle ? _vibrationOn : _vibrationOff;
    }

    public void OnRestoreButtonClicked()
    {
        Game.Instance.IAPController.RestorePurchases();
    }

    public void OnNoAdsButtonClicked()
    {
        Game.Instance.IAPController.BuyItem(IAPController.InAppProductId.noads);
    }

    public void OnRaycastTargetClicked()
    {
        ToggleOptions(_isOptionsOn);
    }

    /// <summary>
    /// The branch is chosen by _isOptionsOn rather than by the parameter, so the button and the
    /// backdrop both act as open/close switches.
    /// </summary>
    private void ToggleOptions(bool toggle)
    {
        if (!_isAnimationFinished)
            return;

        if (_isOptionsOn)
        {
            // Closing reverses each opening offset: +320 for vibration, +640 for restore and +960
            // for no-ads. This puts the buttons back where opening found them.
            _isAnimationFinished = false;

            _optionsRaycastTargetButton.gameObject.SetActive(false);

            // The gear's return to 0 degrees lasts 0.6 s with ads on, matching the no-ads slide,
            // and 0.2 s otherwise. When it completes, a non-VIP player's VIP button reappears and
            // slides 105 units down from where it was parked.
            LeanTween.rotateZ(_optionsButton.gameObject, 0, (bool)Game.Instance.PlayerData.IsAdsActive ? 0.6f : 0.2f).setOnComplete(() =>
            {
                if (!(bool)Game.Instance.PlayerData.IsVip && _vipButton != null)
                {
                    _vipButton.gameObject.SetActive(true);
                    LeanTween.moveLocalY(_vipButton.gameObject, _vipButton.transform.localPosition.y - 105f, .25f);
                }
            });
            LeanTween.alpha(_optionsRaycastTargetButton, 0, (bool)Game.Instance.PlayerData.IsAdsActive ? 0.6f : 0.2f);

            // With ads off this 0.2 s tween is the last one, so it reopens the gate; with ads on,
            // the 0.6 s no-ads tween does that instead.
            LeanTween.moveLocalY(_vibrationToggle.gameObject, _vibrationToggle.transform.localPosition.y + 320, 0.2f).setOnComplete(() =>
            {
                if (!(bool)Game.Instance.PlayerData.IsAdsActive)
                {
                    _isAnimationFinished = true;
                }
            });

            LeanTween.moveLocalY(_restorePurchaseButton.gameObject, _restorePurchaseButton.transform.localPosition.y + 640f, 0.4f);
            
            if ((bool)Game.Instance.PlayerData.IsAdsActive)
            {
                LeanTween.moveLocalY(_noAdsButton.gameObject, _noAdsButton.transform.localPosition.y + 960f, 0.6f).setOnComplete(() =>
                {
                    _isAnimationFinished = true;
                });
            }
        }
        else
        {
            // On opening, the VIP button is hidden and parked at the gear's position, the point
            // the close path later slides it down from.
            if (_vipButton != null)
            {
                _vipButton.gameObject.SetActive(false);
                _vipButton.transform.localPosition = _optionsButton.transform.localPosition;
            }

            _isAnimationFinished = false;

            _optionsRaycastTargetButton.gameObject.SetActive(true);

            // The gear turns to -60 degrees while the backdrop fades to 0.7 alpha over the same
            // duration.
            LeanTween.rotateZ(_optionsButton.gameObject, -60f, (bool)Game.Instance.PlayerData.IsAdsActive ? 0.6f : 0.2f);
            LeanTween.alpha(_optionsRaycastTargetButton, 0.7f, (bool)Game.Instance.PlayerData.IsAdsActive ? 0.6f : 0.2f);

            LeanTween.moveLocalY(_vibrationToggle.gameObject, _vibrationToggle.transform.localPosition.y - 320, 0.2f).setOnComplete(() =>
            {
                if (!(bool)Game.Instance.PlayerData.IsAdsActive)
                {
                    _isAnimationFinished = true;
                }
            });

            // The restore button moves whatever the ads state is, unlike the no-ads button, so its
            // +640 on close always matches this -640.
            LeanTween.moveLocalY(_restorePurchaseButton.gameObject, _restorePurchaseButton.transform.localPosition.y - 640, 0.4f);

            if ((bool)Game.Instance.PlayerData.IsAdsActive)
            {
                LeanTween.moveLocalY(_noAdsButton.gameObject, _noAdsButton.transform.localPosition.y - 960, 0.6f).setOnComplete(() =>
                {
                    _isAnimationFinished = true;
                });
            }
        }

        // Example: opening with ads active clears the gate, sets the flag to open, and the gate
        // reopens after the 0.6 s no-ads tween.
        _isOptionsOn = !_isOptionsOn;
    }
}
