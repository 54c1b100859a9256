/*
 * Holds raw downloaded bytes. Assigning Bytes, including in the constructor, also sets FileType to
 * Bytes.
 */
namespace Assets.Dranolio.PanDownloadManager
{
    public class PanDownloadedBytes : PanDownloadedFile
    {
        private byte[] _bytes;

        public PanDownloadedBytes(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes
        {
            get => _bytes;
            set
            {
                _bytes = value;
                FileType = FileTypes.Bytes;
            }
        }
    }
}
