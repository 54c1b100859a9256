/*
 * States of a session; Game moves between Playing, Paused and GameOver.
 */
namespace Selbevex.Scripts.Controllers
{
    public enum GameStatus
    {
        Intro,
        Playing,
        Paused,
        GameOver
    }
}
