/*
 * Callbacks for entering fury mode with its data and leaving it with the rocket-explosion count.
 */
using Selbevex.Scripts.DataContainers.CustomizationItems;

namespace Selbevex.Scripts.Interfaces
{
    public interface IFuryModeHandler
    {
        void OnFuryModeEnter(FuryData furyData);

        void OnFuryModeExit(int rocketExplosionCount);
    }
}
