/*
 * Game modes; their order sets the int values that index the challenge sprites.
 */
namespace Selbevex.Scripts.Controllers
{
    public enum GameMode
    {
        Endless,
        Arcade,
        Fury,
        Enemies,
        Waves,
        TimeTrial
    }
}
