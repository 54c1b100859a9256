/*
 * Stand-in for UnityNativeShareKit's TakeAndShareScreenshot component (screen capture and the
 * device's share sheet). Nothing is drawn here, so a screenshot is a blank PNG of Screen.width x
 * Screen.height, written at the end of the frame into Application.persistentDataPath, after which
 * ScreenShotCaptured is raised with its path. Sharing is logged as "[Share] <path>".
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace UnityNativeShareKit
{
    public class TakeAndShareScreenshot : MonoBehaviour
    {
        public static event Action<string> ScreenShotCaptured;

        private string _path;

        /// <summary>
        /// The file is named by fileName, or "screenshot.png" when it is empty.
        /// </summary>
        public void TakeScreenshot(string fileName)
        {
            StartCoroutine(Capture(string.IsNullOrEmpty(fileName) ? "screenshot.png" : fileName));
        }

        public void ShareScreenshot(string message)
        {
            Debug.Log("[Share] " + _path + (string.IsNullOrEmpty(message) ? string.Empty : " " + message));
        }

        public void DeleteScreenshot()
        {
            if (_path != null && File.Exists(_path))
                File.Delete(_path);
        }

        private IEnumerator Capture(string fileName)
        {
            yield return new WaitForEndOfFrame();

            Directory.CreateDirectory(Application.persistentDataPath);
            _path = Path.Combine(Application.persistentDataPath, fileName);
            File.WriteAllBytes(_path, BlankPng(Screen.width, Screen.height));
            ScreenShotCaptured?.Invoke(_path);
        }

        /// <summary>
        /// A black RGB PNG: signature, IHDR, one zlib-compressed IDAT of zero rows, IEND.
        /// </summary>
        private static byte[] BlankPng(int width, int height)
        {
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;

            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 3];
                for (var y = 0; y < height; y++)
                    zlib.Write(row, 0, row.Length);
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var bytes = new byte[12 + data.Length];
            WriteInt(bytes, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, bytes, 4);
            data.CopyTo(bytes, 8);
            WriteInt(bytes, 8 + data.Length, (int)Crc(bytes, 4, 4 + data.Length));
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteInt(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }

        private static uint Crc(byte[] bytes, int offset, int count)
        {
            var crc = 0xFFFFFFFFu;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= bytes[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }

            return ~crc;
        }
    }
}
