/*
 * Names two layer indices by explicit value: Player 8 and FurySpawn 9.
 */
namespace Selbevex.Scripts.Controllers
{
    public enum GameLayersEnum
    {
        Player = 8,
        FurySpawn = 9
    }
}
