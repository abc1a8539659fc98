/*
 * Runs a first-in, first-out queue of asynchronous loading steps behind a lazily created
 * singleton, with one step in flight at a time. LoadSceneAsync queues two scene loads and starts
 * the head. The caller must then call DoUpdate repeatedly; it updates the head, dequeues it once
 * done and starts the next. LoadSceneAsync and LoadBundleAsset implement IOperation. A finished
 * step may return a DependencyItem, which is collected into m_CurrentScene when one is set, and
 * UnloadScene frees those bundles unless they are marked DontUnload.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

class DescriptionItem
{
    public string Path;
    public bool DontUnload;
    public string[] Tags;

    public DescriptionItem(string path, bool dontUnload, string[] tags)
    {
        Path = path;
        DontUnload = dontUnload;
        Tags = tags;
    }

    public DescriptionItem(string path) : this(path, false, new string[] { }) { }

    public DescriptionItem(string path, bool dontUnload) : this(path, dontUnload, new string[] { }) { }

    /// <summary>
    /// True only when at least one tag is given; the shorter constructors pass an empty array, so
    /// they always yield false.
    /// </summary>
    public bool OnDemand
    {
        get { return Tags.Length > 0; }
    }
}

class SceneDescription
{
    public string Name;
    public DescriptionItem[] Dependencies;

    public SceneDescription(string sceneName, DescriptionItem[] dependencies)
    {
        Name = sceneName;
        Dependencies = dependencies;
    }
}

/// <summary>
/// IsDone, Progress and GetDependency read the request that Start creates, so Start must come
/// first; the queue starts each step before polling it.
/// </summary>
class LoadBundleAsset : IOperation
{
    string m_BundlePath;
    bool m_DontUnload;
    AssetBundleCreateRequest m_CreateRequest;

    public LoadBundleAsset(string bundlePath, bool dontUnload)
    {
        m_BundlePath = bundlePath;
        m_DontUnload = dontUnload;
    }

    public LoadBundleAsset(string bundlePath) : this(bundlePath, false) { }

    public AsyncOperation GetAsyncOperation()
    {
        return m_CreateRequest;
    }

    public void Start()
    {
        m_CreateRequest = AssetBundle.LoadFromFileAsync(m_BundlePath);
    }

    public void Update()
    {
    }

    public DependencyItem GetDependency()
    {
        // Pairs the loaded bundle with its path and DontUnload flag so UnloadScene can later
        // decide whether to free it.
        return new DependencyItem(m_BundlePath, m_DontUnload, m_CreateRequest.assetBundle);
    }

    public bool IsDone
    {
        get { return m_CreateRequest.isDone; }
    }

    public float Progress
    {
        get { return m_CreateRequest.progress; }
    }

    public string Print()
    {
        return "LoadBundleAsset: " + m_BundlePath;
    }
}
class LoadSceneAsync : IOperation
{
    string m_SceneName;
    System.Action m_OnDone;
    AsyncOperation m_LoadSceneOperation;
    UnityEngine.SceneManagement.LoadSceneMode m_Mode;

    public LoadSceneAsync(string scenePath, UnityEngine.SceneManagement.LoadSceneMode mode, System.Action onDone)
    {
        m_SceneName = scenePath;
        m_Mode = mode;
        m_OnDone = onDone;
    }

    public LoadSceneAsync(string scenePath, UnityEngine.SceneManagement.LoadSceneMode mode) : this(scenePath, mode, null)
    { }

    public LoadSceneAsync(string scenePath) : this(scenePath, UnityEngine.SceneManagement.LoadSceneMode.Single, null)
    { }

    public AsyncOperation GetAsyncOperation()
    {
        return m_LoadSceneOperation;
    }

    public void Start()
    {
        m_LoadSceneOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(m_SceneName, m_Mode);
    }

    /// <summary>
    /// DoUpdate calls this before it checks IsDone, so the callback runs in the same call that
    /// dequeues the step, and therefore only once.
    /// </summary>
    public void Update()
    {
        if (IsDone)
        {
            if (m_OnDone != null)
            {
                m_OnDone();
            }
            if (m_Mode == UnityEngine.SceneManagement.LoadSceneMode.Additive)
            {
                // An additive load leaves the earlier scene loaded, so the new one is made active
                // by name; newly created objects then go into it.
                UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName(m_SceneName));
            }
                
        }
    }

    /// <summary>
    /// Scene loads give no bundle, and SceneDependency.AddDependency ignores null.
    /// </summary>
    public DependencyItem GetDependency() {
        return null;
    }

    public bool IsDone {
        get { return m_LoadSceneOperation.isDone; }
    }
    public float Progress
    {
        get { return m_LoadSceneOperation.progress; }
    }

    public string Print()
    {
        return "LoadSceneAsync: " + m_SceneName;
    }
}

class DependencyItem
{
    public string Path;
    public bool DontUnload;
    public AssetBundle Bundle;

    public DependencyItem(string path, bool dontUnload, AssetBundle bundle)
    {
        Path = path;
        DontUnload = dontUnload;
        Bundle = bundle;
    }
}

class SceneDependency
{
    public SceneDescription Description;
    public List<DependencyItem> Dependecies = new List<DependencyItem>();

    public SceneDependency()
    {
    }

    public void AddDependency(DependencyItem dependency)
    {
        if (dependency != null)
        {
            Dependecies.Add(dependency);
        }
    }
}


public class AssetsManager
{
    static AssetsManager m_Instance;

    private List<SceneDescription> m_ScenesDescription = new List<SceneDescription>();

    private Queue<IOperation> m_Operations = new Queue<IOperation>();

    private SceneDependency m_CurrentScene;

    /// <summary>
    /// Queue length when the current batch was queued; Progress divides by it.
    /// </summary>
    private int m_InitialOperationsCount;

    public AssetsManager()
    {
        InitDependenciesDescription();
    }

    public static AssetsManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new AssetsManager();
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// Gives the head step's AsyncOperation, so callers can inspect the load in progress; returns
    /// null when the queue is empty.
    /// </summary>
    public AsyncOperation GetAsyncOperation()
    {
        AsyncOperation result = null;

        IOperation op = m_Operations.Count > 0 ? m_Operations.Peek() : null;

        if (op != null)
        {
            result = op.GetAsyncOperation();
        }
        return result;
    }

    /// <summary>
    /// Returns true while steps remain, so a caller can loop until it gets false; with an empty
    /// queue it does nothing and returns false.
    /// </summary>
    public bool DoUpdate()
    {
        if (m_Operations.Count > 0)
        {
            IOperation op = m_Operations.Peek();

            op.Update();

            if (op.IsDone)
            {
                Debug.Log("Opearation finished: " + op.Print());
                if(m_CurrentScene != null)
                {
                    m_CurrentScene.AddDependency(op.GetDependency());
                }

                m_Operations.Dequeue();

                if(m_Operations.Count > 0)
                {
                    // Starting the next step only here keeps one step in flight at a time.
                    m_Operations.Peek().Start();
                    Debug.Log("Opearation started: " + m_Operations.Peek().Print());
                }
            }
        }
        return !IsDone;
    }

    void InitDependenciesDescription()
    {
    }

    void UnloadScene()
    {
        if (m_CurrentScene == null)
        {
            return;
        }

        // Walks backwards so RemoveAt does not shift entries not yet visited; Unload(true) also
        // destroys objects loaded from the bundle, while DontUnload items stay in the list.
        for (int i = m_CurrentScene.Dependecies.Count - 1; i >= 0; --i)
        {
            DependencyItem item = m_CurrentScene.Dependecies[i];
            if (!item.DontUnload)
            {
                item.Bundle.Unload(true);
                m_CurrentScene.Dependecies.RemoveAt(i);
            }
        }
    }

    public void LoadSceneAsync(string sceneName)
    {
        // Single mode first replaces every loaded scene with "empty_scene". Its callback then
        // frees the old scene's bundles, unused assets and managed garbage while little is loaded.
        m_Operations.Enqueue(new LoadSceneAsync("empty_scene", UnityEngine.SceneManagement.LoadSceneMode.Single, () => {
            if (m_CurrentScene!= null) {
                UnloadScene();
            }

            Resources.UnloadUnusedAssets();
            System.GC.Collect();
			
        })); 

        // The target loads additively on top of the empty scene and is made active when done.
        m_Operations.Enqueue(new LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive));

        if (m_Operations.Count > 0)
        {
            m_Operations.Peek().Start();
            Debug.Log("Operation started: " + m_Operations.Peek().Print());
        }

        m_InitialOperationsCount = m_Operations.Count;
    }

    public float Progress()
    {
        if (IsDone)
        {
            return 1.0f;
        }
        // Completed steps plus the head's fraction, over the batch size: with 2 queued, one done
        // and the head at 0.5, (2 - 1 + 0.5) / 2 = 0.75.
        return (m_InitialOperationsCount - m_Operations.Count + m_Operations.Peek().Progress) / (float)m_InitialOperationsCount;
    }

    public bool IsDone
    {
        get { return m_Operations.Count == 0; }
    }
}
