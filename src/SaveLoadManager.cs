/*
 * Gathers the state of every save handler in the loaded scenes into a dictionary keyed by handler
 * id, passes it to a background SaveThread, and later restores it by loading the chapter's game
 * scene and giving each handler its queue back. Save sets the shared state to InProgress,
 * SaveThread calls SaveComplete once its queue is empty, and IsSaveFinished reports that
 * completion a single time. Save listings are read from the .bin metadata files in the Saves
 * folder, filtered by chapter and sorted newest first. UserSettings is a separate key-value store
 * kept as JSON in GameSettings.ini.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FullSerializer;
using UnityEngine;

public static class SaveLoadManager
{
    public static bool IsLoadInProgress { get; private set; }

    /// <summary>
    /// Requires a UniqueId component on the object, because GetComponent returns null without one
    /// and reading UID then throws.
    /// </summary>
    public static string GetUID(this GameObject _object)
    {
        UniqueId uniqueId = _object.GetComponent<UniqueId>();
        return uniqueId.UID;
    }

    public static void Handle(this SaveLoadHandler handler)
    {
    }

    public static string GetPersonalPath()
    {
        return m_PersonalPath;
    }

    public static string GetSavesPath()
    {
        return m_Path;
    }

    /// <summary>
    /// Collects every MonoBehaviour implementing SaveLoadHandler whose scene has root objects and
    /// adds the EndGameController. It then puts Npc handlers first and drops duplicates, so the
    /// controller appears once even when it was already found. LINQ's OrderBy is stable, so all
    /// other handlers keep the order in which they were found.
    /// </summary>
    private static IEnumerable<SaveLoadHandler> GetHandlers()
    {
        EndGameController controller = UnityEngine.Object.FindObjectOfType<EndGameController>();
        if (!controller)
            Debug.LogError("EndGameController not found!");
        IEnumerable<SaveLoadHandler> handlers =
            Resources.FindObjectsOfTypeAll<MonoBehaviour>().Where(n => n is SaveLoadHandler && n.gameObject.scene.rootCount > 0).Select(n => n as SaveLoadHandler);
        return Misc.Append<SaveLoadHandler>(handlers, controller).OrderBy(n => n.GetType() == typeof (Npc) ? 0 : 1).Distinct();
    }

    /// <summary>
    /// Each handler fills its own queue, so its OnLoad must dequeue in the same order that OnSave
    /// enqueued. Only the collection runs here; files are written later on the save thread, so
    /// callers poll IsSaveFinished.
    /// </summary>
    public static IEnumerator Save()
    {
        m_SaveState = SaveStates.InProgress;

        Dictionary<string, Queue<object>> objects = new Dictionary<string, Queue<object>>();
        List<SaveLoadHandler> handlers = GetHandlers().ToList();
        foreach (SaveLoadHandler handler in handlers)
        {
            Queue<object> data = new Queue<object>();
            handler.OnSave(data);

            if (handler is MonoBehaviour)
            {
                SaveLoadComponents components = (handler as MonoBehaviour).GetComponent<SaveLoadComponents>();
                if (components)
                {
                    Queue<object> componentsData = new Queue<object>();
                    components.OnSave(componentsData);
                    objects.Add(m_ComponentsPrefix + handler.HandlerID(), componentsData);
                }
            }

            // When two handlers share an id, only the first one's data is kept and the second is
            // logged.
            if (objects.ContainsKey(handler.HandlerID()))
            {
                Debug.LogError(
                    "Handler " + handlers.FirstOrDefault(hh => hh.HandlerID() == handler.HandlerID()) + " and handler " + handler + " has the same UID",
                    (handler as MonoBehaviour).gameObject);
            }
            else
            {
                objects.Add(handler.HandlerID(), data);
            }
        }

        byte[] screenshot = null;

        // SavePath is a fresh GUID name inside the Saves folder, because m_Path ends with a slash.
        // RunTask can replace it with an existing save's files.
        SaveThread.SaveTask task = new SaveThread.SaveTask
        {
            SavePath = m_Path + Guid.NewGuid(),
            SaveName = QuestManager.ActiveQuest,
            Objects = objects,
            Screenshot = screenshot,
            Mode = BalanceSingleton<GameSettings>.instance.CURRENT_MODE
        };

        m_SaveThread.AddTask(task);

        yield return null;
    }

    /// <summary>
    /// Called from the SaveThread's background thread when it has no pending tasks.
    /// </summary>
    public static void SaveComplete()
    {
        m_SaveState = SaveStates.Finished;
    }

    public static bool IsSaveInProgress()
    {
        return m_SaveState == SaveStates.InProgress;
    }

    /// <summary>
    /// Consumes the Finished state. The first call after a save finishes returns true and resets
    /// the state to NotStarted, and later calls return false until the next save finishes.
    /// </summary>
    public static bool IsSaveFinished()
    {
        if (m_SaveState == SaveStates.Finished)
        {
            m_SaveState = SaveStates.NotStarted;
            return true;
        }
        return false;
    }

    public static SaveLoadData[] GetSaves()
    {
        return GetSaves(BalanceSingleton<ChaptersSettings>.instance.CurrentChapter);
    }

    public static SaveLoadData[] GetSaves(ChaptersSettings.Chapters chapter)
    {
        return GetSavesData().Where(data => data.chapter == chapter).ToArray();
    }
    public static SaveLoadData[] GetAllChaptersSaves()
    {
        return GetSavesData().ToArray();
    }


    /// <summary>
    /// A .bin file whose SaveLoadData is not Valid is skipped. A .save or .jpg file that no valid
    /// save references is moved to OldSaves, unless a file with the same name is already there. The
    /// result is ordered by date, newest first, so index 0 is the latest save.
    /// </summary>
    static IEnumerable<SaveLoadData> GetSavesData()
    {
        List<SaveLoadData> data = new List<SaveLoadData>();
        if (Directory.Exists(m_Path))
        {
            Misc.Modify(
                Directory.GetFiles(m_Path, "*.bin"),
                f =>
                {
                    SaveLoadData d = new SaveLoadData(f);
                    if (d.Valid)
                        data.Add(d);
                }
                );
            //Move old unsupported saves
            string[] oldSaves =
                Directory.GetFiles(m_Path).Where(f => (f.EndsWith(".save") || f.EndsWith(".jpg")) && data.FirstOrDefault(d => d.path == f || d.file == f) == null).ToArray();
            if (oldSaves.Length > 0)
            {
                if (!Directory.Exists(m_PathOld))
                {
                    Directory.CreateDirectory(m_PathOld);
                }
                Misc.Modify(oldSaves, f =>
                {
                    string path = m_PathOld + Path.GetFileName(f);
                    if (File.Exists(f) && !File.Exists(path))
                        File.Move(f, path);
                });
            }
        }
        return data.OrderByDescending(d => d.date).ToArray();
    }

    /// <summary>
    /// Deletes only the .bin metadata and .data payload files in the Saves folder, and leaves
    /// OldSaves untouched.
    /// </summary>
    public static void RemoveAllSaves()
    {
        Misc.Modify(Directory.GetFiles(m_Path).Where(f => f.EndsWith(".bin") || f.EndsWith(".data")), File.Delete);
    }

    /// <summary>
    /// Loads the newest save of the current chapter. At least one save must exist, otherwise
    /// indexing the empty array throws.
    /// </summary>
    public static IEnumerator LoadAsyncAutosave(Action callback = null, Action<AsyncOperation> progress_callback = null)
    {
        return LoadAsync(GetSaves()[0], callback, progress_callback);
    }

    public static IEnumerator LoadAsync(SaveLoadData meta, Action callback = null, Action<AsyncOperation> progress_callback = null)
    {
        // Version, mode and chapter are set before the scene starts loading, so the new scene and
        // the handlers see the save's values. The chapter also picks which game scene name is
        // loaded.
        IsLoadInProgress = true;
        SaveLoadData.VERSION = meta.version;
        BalanceSingleton<GameSettings>.instance.CURRENT_MODE = meta.mode;
        BalanceSingleton<ChaptersSettings>.instance.CurrentChapter = meta.chapter;
        AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(BalanceSingleton<ChaptersSettings>.instance.CurrentSettings.ScenesNames[ChapterSettings.SceneTypes.Game]);
        // progress_callback receives the operation once per frame until isDone is true.
        while (!operation.isDone)
        {
            if (progress_callback != null)
                progress_callback(operation);
            yield return null;
        }

        //A save whose data file is gone reads as empty
        using (TextReader r = File.Exists(meta.file) ? (TextReader)new StreamReader(meta.file) : new StringReader(string.Empty))
        {
            fsData json;
            fsResult parsed = fsJsonParser.Parse(r.ReadToEnd(), out json);
            fsSerializer s = new fsSerializer();
            Dictionary<string, Queue<object>> data = null;
            //A corrupt save restores nothing: each handler reports its data missing
            if (parsed.Failed || s.TryDeserialize(json, ref data).Failed)
                data = new Dictionary<string, Queue<object>>();
            //Handlers can try restore it states
            List<Npc> npcs = SaveLoadManager.GetHandlers().OfType<Npc>().ToList();
            // Handlers are looked up again after the scene load, so they are the new scene's
            // objects. Only MonoBehaviour handlers are restored, and their component data is
            // loaded before the handler's own queue. An exception from one handler is logged as a
            // warning and the remaining handlers still load.
            foreach (SaveLoadHandler handler in SaveLoadManager.GetHandlers())
            {
                string id = handler.HandlerID();
                try
                {
                    if (handler is MonoBehaviour)
                    {
                        if (!data.ContainsKey(id))
                        {
                            Debug.LogError("Saved data not found for " + handler);
                        }
                        else
                        {
                            SaveLoadComponents components = (handler as MonoBehaviour).GetComponent<SaveLoadComponents>();
                            if (components && data.ContainsKey(m_ComponentsPrefix + id))
                            {
                                components.OnLoad(data[m_ComponentsPrefix + id]);
                            }
                            handler.OnLoad(data[id]);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Handler '"+handler+ " can not load: "+e);
                }
            }

            // Each Npc handler collected before the loop that has no entry in the data is logged
            // again here.
            foreach (SaveLoadHandler npc in npcs)
            {
                if (!data.ContainsKey(npc.HandlerID()))
                {
                    Debug.LogError("Saved data not found for " + npc);
                }
            }
        }
        // Waits one more frame before IsLoadInProgress is cleared and callback runs.
        yield return null;

        IsLoadInProgress = false;

        if (callback != null)
        {
            callback();
        }
    }

    public static class UserSettings
    {
        static Dictionary<string, object> gameSettings = new Dictionary<string, object>();

        /// <summary>
        /// Overwrites any earlier value stored under the same name; nothing reaches disk until Save
        /// is called.
        /// </summary>
        public static void SetValue<T>(string name, T value)
        {
            gameSettings[name] = value;
        }

        /// <summary>
        /// T must match the stored value's type, or the cast throws InvalidCastException; a name
        /// that was never set returns defaultValue.
        /// </summary>
        public static T GetValue<T>(string name, T defaultValue = default(T))
        {
            object value;
            if (gameSettings.TryGetValue(name, out value))
            {
                return (T)value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Creating the Saves folder also creates persistentDataPath if it is missing. The whole
        /// dictionary is then written as compressed JSON, replacing the previous file.
        /// </summary>
        public static void Save()
        {
            if (!Directory.Exists(m_Path))
            {
                Directory.CreateDirectory(m_Path);
            }

            StreamWriter file = new StreamWriter(m_GameSettingsFile);
            fsData json;
            fsSerializer s = new fsSerializer();
            s.TrySerialize(gameSettings, out json);
            fsJsonPrinter.CompressedJson(json, file);
            file.Close();
        }

        /// <summary>
        /// With no settings file present, the in-memory dictionary is left as it is.
        /// </summary>
        public static void Load()
        {
            if (File.Exists(m_GameSettingsFile))
            {
                StreamReader data = new StreamReader(m_GameSettingsFile);
                fsData json = fsJsonParser.Parse(data.ReadToEnd());
                fsSerializer s = new fsSerializer();
                s.TryDeserialize(json, ref gameSettings);
                data.Close();
            }
        }
    }

    /// <summary>
    /// Static initializers run in textual order, so m_PersonalPath is set before the paths built
    /// from it.
    /// </summary>
    static string m_PersonalPath = Application.persistentDataPath;
    static string m_Path = m_PersonalPath + "/Saves/";
    static string m_PathOld = m_PersonalPath + "/OldSaves/";
    static string m_GameSettingsFile = m_PersonalPath + "/GameSettings.ini";

    static SaveThread m_SaveThread = new SaveThread();

    enum SaveStates
    {
        NotStarted,
        InProgress,
        Finished
    }

    /// <summary>
    /// Shared between the main thread and the SaveThread's background thread.
    /// </summary>
    static SaveStates m_SaveState = SaveStates.NotStarted;

    static readonly int m_TextureWidth = 512;
    /// <summary>
    /// Prefix for the key of a handler's SaveLoadComponents data, so a handler with id "abc" stores
    /// its components under "Componentsabc".
    /// </summary>
    static readonly string m_ComponentsPrefix = "Components";
}
