/*
 * Forces Unity UI layout to be computed at once for a transform tree. The children are done before
 * their parent, so a parent sized by its children sees their new sizes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selbevex.Scripts.Utilities
{
    public static class LayoutHelper
    {
        // Rebuilds the layout of the transform (and, when recursive, of its children first).
        public static void ForceRebuildLayoutImmediate(Transform transform, bool recursive)
        {
            if (recursive)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    ForceRebuildLayoutImmediate(transform.GetChild(i), true);
                }
            }

            // Transforms that are not RectTransforms are skipped themselves, but their children
            // are still visited when recursive.
            if (transform is RectTransform rectTransform)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }
    }
}
