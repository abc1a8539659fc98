/*
 * The asset bundle manager as far as this build can use it. No asset bundles ship with the build
 * and nothing downloads them, so there is no manifest to fetch: Initialize is ready at once and
 * calls its callback, and LoadLevelAsync loads the named scene directly. An asset operation has no
 * bundle request to wait for (m_Request stays null): it is done at once and has no asset.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public static class AssetBundleManager
    {
        public static AssetBundleManifest AssetBundleManifestObject { get; set; }

        public static void Initialize(Action onReady)
        {
            if (onReady != null)
            {
                onReady();
            }
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            return new AssetBundleLoadLevelOperation(SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single));
        }

        private class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
        {
            readonly AsyncOperation m_Operation;

            public AssetBundleLoadLevelOperation(AsyncOperation operation)
            {
                m_Operation = operation;
            }

            public override bool Update()
            {
                return !IsDone();
            }

            public override bool IsDone()
            {
                return m_Operation == null || m_Operation.isDone;
            }

            public override float GetProgress()
            {
                return m_Operation != null ? m_Operation.progress : 1f;
            }
        }
    }

    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected readonly string m_AssetBundleName;
        protected readonly string m_AssetName;
        protected readonly Type m_Type;
        protected AssetBundleRequest m_Request;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
        {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
        }

        public override T GetAsset<T>()
        {
            return m_Request != null && m_Request.isDone ? m_Request.asset as T : null;
        }

        public override bool Update()
        {
            return !IsDone();
        }

        public override bool IsDone()
        {
            return m_Request == null || m_Request.isDone;
        }
    }
}
