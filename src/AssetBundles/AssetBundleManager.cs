/*
 * Holds a loaded bundle together with its reference count, and maps the running platform to the
 * name used for its asset bundles.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        /// <summary>
        /// Starts at 1 because the constructor runs for the bundle's first user.
        /// </summary>
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }
    }

    public class Utility
    {
        public const string AssetBundlesOutputPath = "build/AssetBundles";

        public static string GetPlatformName()
        {
            return GetPlatformForAssetBundles(Application.platform);
        }

        /// <summary>
        /// Only the Windows, OSX and Linux players get a name. Every other platform, including the
        /// editor and the mobile players, gets null, so any caller that builds a path from this
        /// must handle null.
        /// </summary>
        public static string GetPlatformForAssetBundles(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                case RuntimePlatform.LinuxPlayer:
                    return "Linux";
                default:
                    return null;
            }
        }
    }
}
