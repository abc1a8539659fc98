/*
 * Load operations that Unity coroutines can wait on. Each AssetBundleLoadOperation is an
 * IEnumerator whose MoveNext stays true until IsDone, so yielding one suspends the coroutine until
 * the load finishes; Update returns whether the operation still needs ticking.
 * AsyncSceneLoadOperation gives a scene load or a bundle operation one shared isDone/progress
 * view. The simulation variant returns a ready object at once, and the manifest operation stores
 * the loaded manifest and fires its callback once.
 */
using UnityEngine;
using System;
using System.Collections;

namespace AssetBundles
{
	public class AsyncSceneLoadOperation
	{
		/// <summary>
		/// Only one of these two fields is set, depending on which constructor ran; both properties
		/// check the scene operation first and otherwise read the bundle operation.
		/// </summary>
		readonly AsyncOperation		    m_SceneOperation;
        readonly AssetBundleLoadOperation   m_BundleOperation;

		public AsyncSceneLoadOperation(AsyncOperation sceneOperation)
		{
			m_SceneOperation = sceneOperation;
		}

        public AsyncSceneLoadOperation(AssetBundleLoadOperation bundleOperation)
        {
            m_BundleOperation = bundleOperation;
        }
		
		public bool isDone
		{
			get {
                return (m_SceneOperation != null) ? m_SceneOperation.isDone : m_BundleOperation.IsDone();
            }
		}
		
		public float progress 
		{
			get { 
                return (m_SceneOperation != null) ? m_SceneOperation.progress : m_BundleOperation.GetProgress();
            }
		}
	}
	
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public abstract bool Update ();
		public abstract bool IsDone ();
		
		#region IEnumerator implementation
		
		public object Current
		{
			get
			{
				return null;
			}
		}
		
		/// <summary>
		/// Current is always null, so a coroutine that yields this object waits one frame per
		/// MoveNext until IsDone becomes true.
		/// </summary>
		public bool MoveNext ()
		{
			return !IsDone ();
		}
		
		public void Reset ()
		{
		}
		#endregion

        /// <summary>
        /// Operations that don't override this report 100 as their progress.
        /// </summary>
        public virtual float GetProgress()
		{
			return 100f;
		}
	}
	
	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		public abstract T GetAsset<T>() where T : UnityEngine.Object;
	}
	
	public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
	{
		UnityEngine.Object					m_SimulatedObject;
		
		public AssetBundleLoadAssetOperationSimulation (UnityEngine.Object simulatedObject)
		{
			m_SimulatedObject = simulatedObject;
		}
		
		public override T GetAsset<T>()
		{
			return m_SimulatedObject as T;
		}
		
		/// <summary>
		/// Returning false means no more updates are needed, which matches IsDone always being
		/// true.
		/// </summary>
		public override bool Update()
		{
			return false;
		}
		
		public override bool IsDone()
		{
			return true;
		}
	}

    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        public AssetBundleLoadManifestOperation (string bundleName, string assetName, System.Type type)
            : base (bundleName, assetName, type)
        {
        }

        public event System.Action CompleteCallback;

        public override bool Update()
        {
            base.Update();

            // m_Request comes from the base class. Once that request is done, the manifest is
            // stored in AssetBundleManager.AssetBundleManifestObject and returning false stops
            // further updates.
            if (m_Request != null && m_Request.isDone)
            {
                AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                if (null != CompleteCallback)
                {
                    CompleteCallback();
                    // Clearing the event after invoking it stops listeners from being called again
                    // if Update runs once more.
                    CompleteCallback = null;
                }
                return false;
            }

            return true;
        }
    }
}
