/*
 * The kinds of downloaded file; each PanDownloadedFile subclass tags itself with one.
 */
namespace Assets.Dranolio.PanDownloadManager
{
    public enum FileTypes
    {
        AssetBundle,
        AudioClip,
        Bytes,
        Text,
        Texture2D
    }
}
