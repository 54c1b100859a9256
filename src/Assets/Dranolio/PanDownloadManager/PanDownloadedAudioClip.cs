/*
 * Wraps a downloaded audio clip. Assigning AudioClip, including in the constructor, also tags the
 * object's FileType as AudioClip.
 */
using UnityEngine;

namespace Assets.Dranolio.PanDownloadManager
{
    public class PanDownloadedAudioClip : PanDownloadedFile
    {
        private AudioClip _audioClip;

        public PanDownloadedAudioClip(AudioClip audioClip)
        {
            AudioClip = audioClip;
        }

        public AudioClip AudioClip
        {
            get => _audioClip;
            set
            {
                _audioClip = value;
                FileType = FileTypes.AudioClip;
            }
        }
    }
}
