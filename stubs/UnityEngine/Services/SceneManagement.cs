// Stand-in for Unity's UnityEngine.SceneManagement: the game imports the namespace but calls none of its members;
// the example builds the one scene in code.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
