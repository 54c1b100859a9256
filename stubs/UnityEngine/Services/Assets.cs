// Stands in for UnityEngine's asset types Texture, Texture2D (TextureFormat), Sprite, AudioClip and AssetBundle.
// No pixels are kept: LoadImage reads a PNG's size from its IHDR chunk (unreadable data leaves Unity's 8x8
// placeholder).
using System;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; }

        public bool LoadImage(byte[] data)
        {
            // JPEG data fails here too, where Unity's LoadImage decodes JPEG as well as PNG.
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(PngSignature) ||
                Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
            {
                width = height = 8;
                return false;
            }
            width = ReadBigEndian(data, 16);
            height = ReadBigEndian(data, 20);
            return true;
        }

        /// <summary>
        /// Empty body, where Unity uploads the changed pixels to the GPU; no pixels are kept here.
        /// </summary>
        public void Apply()
        {
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };
        }
    }

    public class AudioClip : Object
    {
    }

    public class AssetBundle : Object
    {
    }
}
