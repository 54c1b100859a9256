/*
 * Drives a fury meter from how long the trigger area overlaps colliders on the FurySpawn layer.
 * Outside fury mode the value fills while something overlaps and the player carrier is not in its
 * invincibility animation, and it drains otherwise. FuryModeReady is raised once the value reaches
 * the threshold. During fury mode the value counts down from the mode's duration and
 * FuryModeFinished is raised at zero. ValueChanged reports the fill fraction every frame, and fury
 * enter and exit arrive through the PanPlaneObject subscription.
 */
namespace Selbevex.Scripts.Entities
{
    using Selbevex.Scripts.Controllers;
    using UnityEngine;
    using Selbevex.Scripts.Interfaces;
    using Selbevex.Scripts.DataContainers.CustomizationItems;
    using System;

    public class FuryCircleTrigger : PanPlaneObject, IFuryModeHandler {

        [SerializeField] private float _secsRequiredToStayForFury;
        [SerializeField] private float _furyDuration;
        [SerializeField] private Collider2D _triggerArea;

        /// <summary>
        /// Divisor for the fill fraction. It is the stay threshold outside fury mode and the fury
        /// duration inside it, so the meter reads 1 when fury starts and drains to 0.
        /// </summary>
        private float _requiredSeconds;

        public static event System.Action<float> ValueChanged;
        public static event System.Action FuryModeReady;
        public static event System.Action FuryModeFinished;

        private float _currentTimeValue;
        private bool _isFuryActive;

        private ContactFilter2D _contactFilter;
        private Collider2D[] _colBuffer;

        public float FuryOMeterFillAmount { get { return _currentTimeValue / _requiredSeconds; } }

        protected override void Awake()
        {
            _currentTimeValue = 0f;
            _requiredSeconds = _secsRequiredToStayForFury;

            base.Awake();
            _isFuryActive = false;

            GameSceneController.GameStarted += OnGameStarted;
            GameSceneController.GameResumed += OnGameResumed;

            _contactFilter = new ContactFilter2D { useLayerMask = true, useTriggers = true, layerMask = 1 << (int)GameLayersEnum.FurySpawn };
            // OverlapCollider fills at most this many entries. Only whether the count is above
            // zero is used here.
            _colBuffer = new Collider2D[10];
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            GameSceneController.GameStarted -= OnGameStarted;
            GameSceneController.GameResumed -= OnGameResumed;
        }

        private void Update() {
            int colCount = _triggerArea.OverlapCollider(_contactFilter, _colBuffer);

            if (_isFuryActive)
            {
                _currentTimeValue -= Time.deltaTime;
                if (_currentTimeValue <= 0)
                {
                    _currentTimeValue = 0;
                    if (FuryModeFinished != null)
                    {
                        FuryModeFinished();
                    }
                }
            }
            else if (colCount > 0 && !Game.Instance.GameSceneController.PlayerCarrier.IsInInvinciblityAnimation)
            {
                _currentTimeValue += Time.deltaTime;
                // The value is not reset here, so the ready event is raised on every frame the
                // value stays at or above the threshold, until fury mode is entered.
                if (_currentTimeValue >= _requiredSeconds)
                {
                    if (FuryModeReady != null)
                    {
                        FuryModeReady();
                    }
                }
            }
            else
            {
                _currentTimeValue = Mathf.Max(0, _currentTimeValue - Time.deltaTime);
            }

            if (ValueChanged != null) {
                ValueChanged(FuryOMeterFillAmount);
            }
        }

        private void OnGameStarted(GameMode gameMode, bool playerReset) {

            if (ValueChanged != null) {
                ValueChanged(0);
            }
            _currentTimeValue = 0;
        }

        private void OnGameResumed() {

            if (ValueChanged != null) {
                ValueChanged(0);
            }
            _currentTimeValue = 0;
        }

        public void OnFuryModeEnter(FuryData furyData) {
            float duration;
            // Example with _furyDuration 10: Arcade gives 8 seconds, Fury mode gives 1.6, and any
            // other mode gives 10.
            if (Game.Instance.Mode == GameMode.Arcade)
            {
                duration = _furyDuration - 2;
            }
            else if(Game.Instance.Mode == GameMode.Fury) {
                duration = _furyDuration * 0.16f;
            }
            else
            {
                duration = _furyDuration;
            }

            _isFuryActive = true;
            _currentTimeValue = duration;
            _requiredSeconds = duration;
        }

        public void OnFuryModeExit(int rocketExplosionCount) {
            _isFuryActive = false;
            _currentTimeValue = 0;
            // Restores the stay threshold, so the next fill is measured against it again.
            _requiredSeconds = _secsRequiredToStayForFury;
        }
    }
}
