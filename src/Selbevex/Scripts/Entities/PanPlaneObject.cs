/*
 * Hooks any subclass that implements IFuryModeHandler to the static fury mode activated and
 * deactivated events in Awake, and unhooks it in OnDestroy. Overrides must call the base methods
 * to keep this pairing.
 */
namespace Selbevex.Scripts.Entities
{
	using UnityEngine;
	using Selbevex.Scripts.Interfaces;
	using Selbevex.Scripts.DataContainers.CustomizationItems;
	using Selbevex.Scripts.Controllers;

	public class PanPlaneObject : MonoBehaviour
	{
		#region Mono

		protected virtual void Awake()
		{
			if(this is IFuryModeHandler)
            {
				var handler = this as IFuryModeHandler;
				GameSceneController.FuryModeActivated += handler.OnFuryModeEnter;
				GameSceneController.FuryModeDeactivated += handler.OnFuryModeExit;
			}
		}

		protected virtual void OnDestroy()
		{
			if (this is IFuryModeHandler)
			{
				var handler = this as IFuryModeHandler;
				GameSceneController.FuryModeActivated -= handler.OnFuryModeEnter;
				GameSceneController.FuryModeDeactivated -= handler.OnFuryModeExit;
			}
		}

		#endregion
	}
}
