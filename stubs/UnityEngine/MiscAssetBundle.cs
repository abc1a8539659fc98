// Stand-in for the Unity engine (UnityEngine): asset bundles. No bundle files exist here: a load finishes at once
// with no bundle, as Unity's does for a missing file.

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            Debug.LogError("Unable to open archive file: " + path);
            var request = new AssetBundleCreateRequest();
            request.Complete();
            return request;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            var request = new AssetBundleRequest();
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleManifest : Object { }
}
