/*
 * Holds the settings for one chapter: which scene name plays each scene role, and whether those
 * scenes load from an asset bundle or through SceneManager. Either way the load is wrapped in an
 * AsyncSceneLoadOperation.
 */
using FullInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

using AssetBundles;
using UnityEngine.SceneManagement;

public class ChapterSettings
{
    public enum SceneTypes
    {
        MainMenu,
        Cutscene,
        Game,
        FinalComics
    }

    public bool LoadFromBundle;

    [InspectorHideIf(FullInspector.fiLogicalOperator.AND, "HideBundleName")]
    public string BundleName = string.Empty;

    public Dictionary<SceneTypes, string> ScenesNames = new Dictionary<SceneTypes, string>();

    public string Name = string.Empty;
    public string Description = string.Empty;

    public List<string> DemoAvailableQuests = new List<string>();

    public AsyncSceneLoadOperation LoadSceneAsync(SceneTypes sceneType, bool isAdditive = false)
    {
        // A scene type missing from ScenesNames throws KeyNotFoundException here.
        var sceneName = ScenesNames[sceneType];
        if (LoadFromBundle)
            return new AsyncSceneLoadOperation(AssetBundleManager.LoadLevelAsync(BundleName, sceneName, isAdditive));
        else
            return new AsyncSceneLoadOperation(SceneManager.LoadSceneAsync(sceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single));
    }

    /// <summary>
    /// InspectorHideIf refers to this property by name, so BundleName is hidden in the inspector
    /// while LoadFromBundle is off.
    /// </summary>
    private bool HideBundleName
    {
        get
        {
            return !LoadFromBundle;
        }
    }
}
