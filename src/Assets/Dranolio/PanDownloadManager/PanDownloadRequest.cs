/*
 * One file for PanDownloadManager to fetch: its address, the kind of file expected, its size when
 * known (-1 unknown) and the version Unity's cache is asked about. The manager writes the
 * download's progress into CurrentProgress; a silenced request is downloaded but not decoded.
 */
using System;

namespace Assets.Dranolio.PanDownloadManager
{
    public class PanDownloadRequest
    {
        public Uri Uri;
        public FileTypes FileType;
        public int FileSize = -1;
        public int Version;
        public float CurrentProgress;
        public bool IsSilenced;

        public PanDownloadRequest(string uri, FileTypes fileType)
        {
            Uri = new Uri(uri);
            FileType = fileType;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Uri.LocalPath, FileType);
        }
    }
}
