/*
 * Declares a MonoBehaviour component with no members of its own.
 */
using UnityEngine;

namespace Selbevex.Scripts.Views
{
    public class PleaseWaitOverlay : MonoBehaviour
    {
    }
}
