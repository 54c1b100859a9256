/*
 * Base for download results. FileType tells callers which subclass they hold, and each subclass
 * sets it in its setter.
 */
namespace Assets.Dranolio.PanDownloadManager
{
    public class PanDownloadedFile
    {
        private FileTypes _fileType;

        public PanDownloadedFile()
        {
        }

        public FileTypes FileType
        {
            get => _fileType;
            set => _fileType = value;
        }
    }
}
