/*
 * Keeps a list of NpcAd entries, each built from an NPCData array. Through the save interface it
 * writes them as a count followed by each ad's data names and rented flag. It rebuilds them by
 * matching those names against NPCData.AllNpcData. It can also find scene Npcs matching given data
 * and hand them to a callback. A coroutine variant additionally spawns absent Npcs from asset
 * bundles under streaming assets. Destruction is deferred to the end of the frame, then unused
 * assets are unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NPCRespawnController : BehaviourSingleton<NPCRespawnController>, SaveLoadHandler
{
    [SerializeField] List<NpcAd> m_NpcAds = new List<NpcAd>();

    public IEnumerable<NpcAd> ads
    {
        // Returns the live list itself, not a snapshot.
        get { return m_NpcAds; }
    }

    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        // The count goes first so OnLoad knows how many ad records follow. The enqueue order here
        // must match the dequeue order there.
        data.Enqueue(m_NpcAds.Count);
        foreach(var ad in m_NpcAds)
        {
            // Only the data names are stored; OnLoad resolves them back to NPCData.
            data.Enqueue(ad.Data.Select(d => d.name).ToList());
            data.Enqueue(ad.rented);
        }
    }

    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        // Loading replaces any ads already held.
        m_NpcAds.Clear();
        var staticData = NPCData.AllNpcData;
        // Each cast relies on OnSave's layout: an int count, then per ad a List<string> followed
        // by a bool.
        var adsCount = (int)data.Dequeue();
        for(var i = 0; i < adsCount; i++)
        {
            var npcDataNames = (List<string>)data.Dequeue();
            // Join keeps the saved name order and drops names missing from the static data. For
            // example, ["a","b"] with only "b" known gives [b].
            var dynamicData = npcDataNames.Join(staticData, name => name, npcData => npcData.name, (name, npcData) => npcData).ToArray();
            var ad = new NpcAd(dynamicData);
            ad.rented = (bool)data.Dequeue();
            m_NpcAds.Add(ad);
        }
    }

    string SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject);
    }

    void Start()
    {
    }

    public void AddToList(NPCData[] _data)
    {
        m_NpcAds.Add(new NpcAd(_data));
    }

    public void RemFromList(NpcAd _ad)
    {
        m_NpcAds.Remove(_ad);
    }

    public void RemFromList(NPCData[] _data)
    {
        // Removes every ad whose entries all appear in _data, including ads with empty Data. With
        // _data {A,B}, ad [A] is removed but ad [A,C] is kept.
        m_NpcAds.RemoveAll(ad =>
            {
                foreach(var n in ad.Data)
                    if(!_data.Any(_n => _n.Equals(n))) return false;

                return true;
            });
    }

    public void LoadNpcBundles(NPCData[] NpcData, Action<Npc[]> callback)
    {
        var npcs = Misc.GetAllObjectsInScene<Npc>().Where(npc => NpcData.Contains(npc.Data));
        // The Where query only runs in ToArray, so with a null callback nothing is searched.
        if(callback != null) callback(npcs.ToArray());
    }

    System.Collections.IEnumerator LoadNpcFromFile(NPCData[] NpcData, Action<Npc[]> callback)
    {
        var createdNpcs = new List<Npc>();
        var absentNpcs = new List<NPCData>();
        var existsNpcs = Misc.GetAllObjectsInScene<Npc>();
        // Splits the requested data into Npcs already in the scene (first Equals match) and data
        // with no Npc yet.
        for(var i = 0; i < NpcData.Length; i++)
        {
            var data = NpcData[i];
            var onScene = false;
            foreach(var npc in existsNpcs)
            {
                if(data.Equals(npc.Data))
                {
                    createdNpcs.Add(npc);
                    onScene = true;
                    break;
                }
            }
            if(!onScene) absentNpcs.Add(data);
        }

        yield return null;

        if(absentNpcs.Count > 0)
        {
            var path = Application.streamingAssetsPath + "/bundles";
            var bundles = new Dictionary<string, string> {
                { "disgusting_oldman", "Assets/NPC/Prefabs/normal_man_16/disgasting.prefab" },
            };
            for(var i = 0; i < absentNpcs.Count; i++)
            {
                // Names absent from the bundle map are logged and skipped, so the callback array
                // can be shorter than NpcData.
                if(bundles.ContainsKey(absentNpcs[i].name))
                {
                    var bundlePath = path + "/" + absentNpcs[i].name;
                    Debug.Log("Bundle path: " + bundlePath);
                    var bundleRequest = AssetBundle.LoadFromFileAsync(bundlePath);
                    yield return bundleRequest;
                    var assetRequest = bundleRequest.assetBundle.LoadAssetAsync<GameObject>(bundles[absentNpcs[i].name]);
                    yield return assetRequest;
                    var npc = (GameObject)Instantiate(assetRequest.asset);
                    // Unload(false) frees the bundle but keeps the already instantiated object.
                    bundleRequest.assetBundle.Unload(false);
                    var transform = npc.GetComponent<Transform>();
                    var recentNpcs = GameObject.Find("RecentNpcs");
                    var pos = GameObject.Find("go_out");
                    // The position is set first, and SetParent with worldPositionStays true keeps
                    // it.
                    npc.transform.position = pos.transform.position;
                    transform.SetParent(recentNpcs.transform, true);

                    var agent = npc.GetComponent<NavMeshAgent>();
                    // Toggling the agent off and on restarts it after its transform was moved.
                    if(agent != null) {
                         agent.enabled = false;
                         agent.enabled = true;
                    } 
                    createdNpcs.Add(npc.GetComponent<Npc>());
                }
                else
                {
                    Debug.Log("Can't load bundle for " + absentNpcs[i].name);
                }
            }
        }

        // Npcs already in the scene come first, then loaded ones in order.
        if(callback != null) callback(createdNpcs.ToArray());
    }

    public void DestroyNpc(Npc npc)
    {
        StartCoroutine(DestroyNpcImpl(npc));
    }

    System.Collections.IEnumerator DestroyNpcImpl(Npc npc)
    {
        // Waits until the end of the frame, so the Npc is not destroyed while the current frame's
        // work may still use it.
        yield return new WaitForEndOfFrame();
        DestroyImmediate(npc.gameObject);
        // Frees assets, such as those from loaded bundles, that no object references any more.
        Resources.UnloadUnusedAssets();
    }
}
