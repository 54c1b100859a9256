/*
 * Republishes every 2D trigger entry on this object through the static Hit event, passing along
 * the other collider.
 */
namespace Selbevex.Scripts.Entities
{
	using System;
	using UnityEngine;

	public class Player : MonoBehaviour
	{	
		#region Events

        public static event Action<Collider2D> Hit;

		#endregion




		private void OnTriggerEnter2D(Collider2D other)
		{
			if(Hit != null)
			{
				Hit(other);
			}
		}
	}
}
