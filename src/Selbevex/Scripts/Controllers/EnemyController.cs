/*
 * Spawns the enemies for the Enemies mode and removes them when a game starts or ends. On game
 * start it clears old enemies and, only in that mode, places as many as the challenge requires
 * evenly around the player. Eliminated enemies leave its list through Enemy's static event.
 */
using System.Collections.Generic;
using System.Linq;
using Selbevex.Scripts.Entities;
using UnityEngine;

namespace Selbevex.Scripts.Controllers
{
    public class EnemyController : MonoBehaviour
    {
        public GameObject CannonPrefab;

        [SerializeField] private List<GameObject> _enemyPrefabs;
        [SerializeField] private float _spawnDistance = 12f;

        private readonly List<Enemy> _enemies = new List<Enemy>();

        private void Awake()
        {
            GameSceneController.GameStarted += OnGameStarted;
            GameSceneController.GameStopped += OnGameStopped;
            Enemy.EnemyEliminated += OnEnemyEliminated;
        }

        private void OnDestroy()
        {
            GameSceneController.GameStarted -= OnGameStarted;
            GameSceneController.GameStopped -= OnGameStopped;
            Enemy.EnemyEliminated -= OnEnemyEliminated;
        }

        private void OnGameStarted(GameMode gameMode, bool resetPlayer)
        {
            RemoveEnemies();
            if (gameMode != GameMode.Enemies)
            {
                return;
            }

            int count = Game.Instance.ChallengeController.RequiredEnemyEliminationCount;
            // Levels 1, 2 and 3 give difficulty 0, 1 and 2; higher levels stay at 2.
            int difficulty = Mathf.Clamp(Game.Instance.ChallengeController.Level - 1, 0, 2);
            Vector3 center = Game.Instance.GameSceneController.PlayerCarrier.transform.position;

            for (int i = 0; i < count; i++)
            {
                // Even spacing: count 3 gives 0°, 120° and 240°, each _spawnDistance from the
                // player.
                float angle = 360f * i / count * Mathf.Deg2Rad;
                Vector3 position = center + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * _spawnDistance;
                // Prefabs cycle by index, and the objects come from the pool.
                var enemy = PoolManager.SpawnObject(_enemyPrefabs[i % _enemyPrefabs.Count], position, Quaternion.identity)
                    .GetComponent<Enemy>();
                // Inactive holders count too, and every holder index from 0 to n-1 is passed, so
                // each holder gets a cannon setup.
                int holderCount = enemy.GetComponentsInChildren<CannonHolder>(true).Length;
                enemy.SetUpCannons(difficulty, Enumerable.Range(0, holderCount).ToArray());
                _enemies.Add(enemy);
            }
        }

        private void OnGameStopped(bool isPaused)
        {
            // A paused stop keeps the enemies in place so the run can resume after the continue
            // popup.
            if (!isPaused)
            {
                RemoveEnemies();
            }
        }

        private void OnEnemyEliminated(Enemy enemy, bool isForce)
        {
            _enemies.Remove(enemy);
        }

        private void RemoveEnemies()
        {
            // Iterates over a copy, so removals from _enemies by OnEnemyEliminated during the loop
            // cannot break the enumeration.
            foreach (var enemy in _enemies.ToList())
            {
                enemy.CleanCannons();
                enemy.ForceDestroy();
            }
            _enemies.Clear();
        }
    }
}
