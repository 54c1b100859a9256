/*
 * Rocket variant worth 12 points whose ResetStats copies all five movement values from the chaser
 * settings of the given ProjectileController.
 */
using Selbevex.Scripts.Controllers;
using UnityEngine;

namespace Selbevex.Scripts.Entities 
{
    public class ChaserRocket : Rocket
    {
        public override int Score => 12;
        
        protected override void ResetStats(ProjectileController controller)
        {
        
            InitialSpeed = controller.ChaserRocketTopSpeed;
            Acceleration = controller.ChaserRocketAcceleration;
            ArrivalSpeed = controller.ChaserRocketArrivalSpeed;
            ManeuverAbility = controller.ChaserRocketManeuverAbility;
            SpeedCap = controller.ChaserRocketSpeedCap;
        }
    }
}
