/*
 * Turret mounted on an enemy's holder that aims at the player and fires rockets. While the player
 * stays within 15 units and inside the holder's angle limit, it turns toward them and accumulates
 * lock time. After 1.15 s it launches a rocket, disables itself, and re-enables after
 * _launchTimeGap unless the game is paused. Its collider is on only during fury mode, and a
 * trigger hit raises HitTaken, which the owning Enemy answers by pooling the cannon behind an
 * explosion. Static game start, stop and resume events turn updates on and off.
 */
using System;
using Selbevex;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Entities.Avatars.Components;
using Selbevex.Scripts.Interfaces;
using UnityEngine;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;


namespace Selbevex.Scripts.Entities 
{
    public class EnemyCannon : Entity, IFuryModeHandler
    {
        [SerializeField]
        protected SpriteRenderer SpriteRenderer;
        
        [SerializeField]
        protected float _launchTimeGap = 1.0f;

        public event Action<EnemyCannon> HitTaken;
        
        public float AngularRangeLimit { get; protected set; }

        private Vector2 _defaultForward;
        
        protected float TargetLockTime = 1.15f;
        
        protected float LinearRangeLimit = 15.0f;

        private float _timePassed = 0.0f;

        private int _difficultySetting = 0;

        private Explosion _explosion;

        protected override void Awake()
        {
            base.Awake();
            // These are static events, so OnDestroy must remove the handlers or the destroyed
            // cannon stays referenced.
            GameSceneController.GameStopped += OnGameStopped;
            GameSceneController.GameStarted += OnGameStarted;
            GameSceneController.GameResumed += OnGameResumed;
        }
        
        protected virtual void OnTriggerEnter2D(Collider2D other) 
        {
            HitTaken?.Invoke(this);
        }
        protected override void UpdateEntity(float deltaTime)
        {
            base.UpdateEntity(deltaTime);
            var vec = (Vector2)(Game.Instance.GameSceneController.PlayerCarrier.transform.position - transform.position);

            // Example: a player 10 units away and 30 degrees off, with a 45 degree limit, is in
            // range; a player 20 units away is not.
            if (vec.magnitude > LinearRangeLimit 
                || Vector2.Angle(_defaultForward, vec) > AngularRangeLimit)
            {
                // Outside range the lock time decays instead of resetting, so brief exits keep
                // some of the progress.
                if(_timePassed > 0) _timePassed-= deltaTime;
                return;
            }
            _timePassed+= deltaTime;
            transform.up = vec;
            
            if(_timePassed < TargetLockTime) return;
            
            // Disabling stops UpdateEntity calls until the delayed callback re-enables the cannon
            // after the launch gap.
            enabled = false;
            _timePassed = 0;
            LaunchRocket();
            CoroutineController.DoAfterGivenTime(_launchTimeGap, () =>
            {
                // When the game is paused, re-enabling is left to OnGameResumed.
                if (!Game.Instance.GameSceneController.IsPaused)
                {
                    enabled = true;
                }
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GameSceneController.GameStopped -= OnGameStopped;
            GameSceneController.GameStarted -= OnGameStarted;
            GameSceneController.GameResumed -= OnGameResumed;
        }

        public void SetDifficulty(int difficulty)
        {
            _difficultySetting = difficulty;
        }

        public virtual void SetHolder(CannonHolder cannonHolder)
        {
            // An explosion left over from the previous DestroyedAnimation is destroyed when the
            // pooled cannon is mounted again.
            if (_explosion != null)
            {
                Destroy(_explosion.gameObject);
                _explosion = null;
            }
            transform.SetParent(cannonHolder.transform);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            // With local rotation reset, this captures the holder's up axis; aiming later rotates
            // the cannon, but the angle limit stays measured from this direction.
            _defaultForward = transform.up;
            AngularRangeLimit = cannonHolder.AngularRangeLimit;
            enabled = true;
        }

        public virtual void DestroyedAnimation()
        {
            _explosion = Singleton<AssetContainer>.Instance.CreateExplosion(0);
            // Placed at the holder, since this cannon is returned to the pool right after the
            // explosion fires.
            _explosion.transform.position = transform.parent.position;
            _explosion.transform.rotation = transform.parent.rotation;
            _explosion.Fire(0);
            PoolManager.ReleaseObject(gameObject);
        }

        protected virtual void LaunchRocket()
        {
            // Random.Range with int bounds excludes the maximum, so difficulty 2 picks a rocket
            // index of 0, 1 or 2.
            Game.Instance.GameSceneController.ProjectileController.LaunchRocketFromAnExternalLauncher(
                transform, Random.Range(0,_difficultySetting + 1), 0.6f, 0f,
                rocket =>
                {
                    // The rocket starts aligned with the cannon at 0.2 scale, then tweens 2 units
                    // forward while growing to full scale over 0.6 s.
                    rocket.transform.up = transform.up;
                    rocket.transform.localScale = new Vector3(0.2f, 0.2f, 1.0f);
                     LeanTween.move(rocket.gameObject,
                         rocket.transform.position + rocket.transform.up.normalized * 2.0f, 0.6f);
                     LeanTween.scale(rocket.gameObject, Vector3.one, 0.6f);
                });
        }

        public void OnFuryModeEnter(FuryData furyData)
        {
            SpriteRenderer.color = furyData.EnemyCannonColor;
            // _collider is enabled only here, so hits on the cannon register only during fury
            // mode.
            _collider.enabled = true;
        }

        public void OnFuryModeExit(int rocketExplosionCount)
        {
            SpriteRenderer.color = Color.white;
            _collider.enabled = false;
        }

        private void OnGameStarted(GameMode gameMode, bool playerReset)
        {
            if (gameMode == GameMode.Enemies)
            {
                enabled = true;
            }
        }

        private void OnGameResumed()
        {
            if (Game.Instance.Mode == GameMode.Enemies)
            {
                enabled = true;
            }
        }
        
        private void OnGameStopped(bool isPaused)
        {
            // Disables on both pause and stop, since the flag is not checked.
            enabled = false;
        }
    }
}
