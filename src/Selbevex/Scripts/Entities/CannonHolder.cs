/*
 * Mount point whose serialized angle limits how far an attached cannon may aim.
 */
using UnityEngine;

namespace Selbevex.Scripts.Entities 
{
    public class CannonHolder : MonoBehaviour
    {
        [SerializeField] 
        private float _angularRangeLimit;
        public float AngularRangeLimit => _angularRangeLimit;
    }
}
