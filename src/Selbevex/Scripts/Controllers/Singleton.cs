using UnityEngine;

namespace Selbevex.Scripts.Controllers
{
    // One live instance of T: the one in the scene, or a new one on its own object when the scene has none.
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }

                if (_instance == null)
                {
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }

                return _instance;
            }
        }
    }
}
