/*
 * Host-side helper of the SDK stand-ins in this folder (it stands in for no vendor part): a hidden
 * MonoBehaviour, made when first needed and made again after its object is destroyed (for example
 * by EngineLoop.Reset), that answers the stand-ins' callbacks on a later frame and runs their
 * per-frame work.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SdkStandIns
{
    internal class SdkRunner : MonoBehaviour
    {
        private static SdkRunner _instance;

        internal static event Action Frame;

        internal static SdkRunner Instance
        {
            get
            {
                if (_instance == null)
                {
                    Frame = null;
                    _instance = new GameObject("~SdkRunner").AddComponent<SdkRunner>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Runs the action after the given real seconds, or on the next frame for zero.
        /// </summary>
        internal static void Later(float seconds, Action action)
        {
            Instance.StartCoroutine(RunLater(seconds, action));
        }

        private static IEnumerator RunLater(float seconds, Action action)
        {
            if (seconds > 0f)
                yield return new WaitForSecondsRealtime(seconds);
            else
                yield return null;

            action();
        }

        private void Update()
        {
            Frame?.Invoke();
        }
    }
}
