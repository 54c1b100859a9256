/*
 * Enemy that lives as long as it has cannons. SetUpCannons spawns pooled cannons onto chosen
 * holders and subscribes to each cannon's HitTaken. Every hit, and any trigger contact on the
 * body, removes one cannon. When none remain, the enemy returns itself to the pool and raises
 * EnemyEliminated; ForceDestroy does the same with the force flag set. Each update also shows a
 * warning sign near the screen edge while the helper reports an offset, and fury mode darkens the
 * sprite.
 */
using System;
using System.Collections.Generic;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Entities.Avatars;
using Selbevex.Scripts.Interfaces;
using UnityEngine;

namespace Selbevex.Scripts.Entities 
{
    public class Enemy : Entity, IFuryModeHandler
    {
        [SerializeField]
        protected CannonHolder[] CannonHolders;

        [SerializeField]
        protected Transform WarningSign;

        [SerializeField]
        protected SpriteRenderer SpriteRenderer;
        
        protected List<EnemyCannon> Cannons = new List<EnemyCannon>(); 

        public static event Action<Enemy, bool> EnemyEliminated;
        
        public int Lives => Cannons.Count;
        
        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            // With no argument, the first cannon in the list is removed.
            TerminateCannon();
        }
        
        protected override void UpdateEntity(float deltaTime)
        {
            base.UpdateEntity(deltaTime);
            var offset = Helpers.ScreenBorderHelper.CalculateScreenBorderOffsetFromPosition(
                Game.Instance.GameSceneController.CameraController.PlayerCamera, transform.position, true); 
                
            if (offset == null)
            {
                WarningSign.gameObject.SetActive(false);
                return;
            }

            // The sign is pulled 2 units back along -offset: an offset of (10,0) places it at the
            // camera position plus (8,0).
            var padding = ((Vector2)(-offset)).normalized * 2.0f;
            WarningSign.transform.position =
                (Vector2)Game.Instance.GameSceneController.CameraController.PlayerCamera.transform.position +
                offset.Value + padding;
            WarningSign.gameObject.SetActive(true);
        }

        protected virtual void OnGetHit()
        {
            if (Lives <= 0)
            {
                OnEliminated(false);
            }
        }

        protected virtual  void TerminateCannon(EnemyCannon cannon = null)
        {
            if (cannon)
            {
                Cannons.Remove(cannon);
            }
            else
            {
                // On an empty list this index throws ArgumentOutOfRangeException.
                cannon = Cannons[0];
                Cannons.RemoveAt(0);
            }
            cannon.DestroyedAnimation();
            // Unsubscribing stops a pooled cannon from calling back into this enemy once it is
            // reused.
            cannon.HitTaken -= TerminateCannon;
            OnGetHit();
        }

        protected virtual void OnEliminated(bool isForce = false)
        {
            // The object returns to the pool before listeners are told; isForce is true only
            // through ForceDestroy.
            PoolManager.ReleaseObject(gameObject);
            EnemyEliminated?.Invoke(this, isForce);
        }

        public void OnFuryModeEnter(FuryData furyData)
        {
            SpriteRenderer.color = Color.black;
        }

        public void OnFuryModeExit(int rocketExplosionCount)
        {
            SpriteRenderer.color = Color.white;
        }

        public void ForceDestroy()
        {
            OnEliminated(true);
        }

        public void CleanCannons()
        {
            // Runs backwards and unsubscribes each cannon before pooling it, so the cannon carries
            // no handler to its next owner.
            for (int i = Cannons.Count - 1; i >= 0; i--)
            {
                Cannons[i].HitTaken -= TerminateCannon;
                PoolManager.ReleaseObject(Cannons[i].gameObject);
            }
            Cannons.Clear();
        }

        public void SetUpCannons(int difficultyLevel, params int[] positionIndexes)
        {
            CleanCannons();
            foreach (var ind in positionIndexes)
            {
                // Negative indexes are skipped: (2, 0, -1, 3) mounts two cannons, on holders 0 and
                // 3, giving Lives of 2.
                if (ind < 0)
                {
                    continue;
                }
                var cannon = PoolManager.SpawnObject(Game.Instance.GameSceneController.EnemyController.CannonPrefab)
                    .GetComponent<EnemyCannon>();
                cannon.SetDifficulty(difficultyLevel);
                cannon.SetHolder(CannonHolders[ind]);
                cannon.gameObject.SetActive(true);
                cannon.HitTaken += TerminateCannon;
                Cannons.Add(cannon);
            }
        }
    }
}
