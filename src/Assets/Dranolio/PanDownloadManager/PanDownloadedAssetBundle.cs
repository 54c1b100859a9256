/*
 * Wraps a downloaded asset bundle. Assigning AssetBundle, including in the constructor, also tags
 * the object's FileType as AssetBundle.
 */
using UnityEngine;

namespace Assets.Dranolio.PanDownloadManager
{
    public class PanDownloadedAssetBundle : PanDownloadedFile
    {
        private AssetBundle _assetBundle;

        public PanDownloadedAssetBundle(AssetBundle assetBundle)
        {
            AssetBundle = assetBundle;
        }

        public AssetBundle AssetBundle
        {
            get => _assetBundle;
            set
            {
                _assetBundle = value;
                FileType = FileTypes.AssetBundle;
            }
        }
    }
}
