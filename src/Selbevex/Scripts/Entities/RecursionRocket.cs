/*
 * A rocket variant that, while not expired, raises the static ReadyForSplit event every _interval
 * seconds if its Depth is above zero; subscribers do the spawning. Its flight stats come from the
 * recursion-rocket fields of ProjectileController.
 */
using System;
using Selbevex.Scripts.Controllers;
using UnityEngine;

namespace Selbevex.Scripts.Entities
{
    public class RecursionRocket : Rocket
    {
        /// <summary>
        /// Seconds since the last split attempt; it returns to 0 on reset and after each attempt.
        /// </summary>
        private float _counter;

        public int Depth;

        [SerializeField] private float _interval = 13f;

        public static event Action<RecursionRocket> ReadyForSplit;

        protected override void UpdateEntity(float deltaTime)
        {
            base.UpdateEntity(deltaTime);
            if (_expired == false)
            {
                _counter += Time.deltaTime;
                // With the default of 13, an attempt happens on the first frame after 13 s of
                // flight, and the count restarts.
                if (_counter > _interval)
                {
                    _counter = 0f;
                    Split();
                }
            }
        }

        public override int Score
        {
            get { return 7; }
        }

        public override void ResetEntity()
        {
            base.ResetEntity();
            _counter = 0f;
        }

        protected override void ResetStats(ProjectileController controller)
        {
            InitialSpeed = controller.RecursionRocketTopSpeed;
            Acceleration = controller.RecursionRocketAcceleration;
            ArrivalSpeed = controller.RecursionRocketArrivalSpeed;
            ManeuverAbility = controller.RecursionRocketManeuverAbility;
            SpeedCap = controller.RecursionRocketSpeedCap;
        }

        /// <summary>
        /// With a Depth of 0 or less, the interval still passes but nothing is raised; Depth itself
        /// is not changed here.
        /// </summary>
        private void Split()
        {
            if (Depth > 0)
            {
                ReadyForSplit?.Invoke(this);
            }
        }
    }
}
