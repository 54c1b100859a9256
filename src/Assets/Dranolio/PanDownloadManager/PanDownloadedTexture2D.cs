/*
 * Wraps a downloaded texture. Assigning Texture2D, including in the constructor, also tags the
 * object's FileType as Texture2D.
 */
using UnityEngine;

namespace Assets.Dranolio.PanDownloadManager
{
    public class PanDownloadedTexture2D : PanDownloadedFile
    {
        private Texture2D _texture2D;

        public PanDownloadedTexture2D(Texture2D texture2D)
        {
            Texture2D = texture2D;
        }

        public Texture2D Texture2D
        {
            get => _texture2D;
            set
            {
                _texture2D = value;
                FileType = FileTypes.Texture2D;
            }
        }
    }
}
