/*
 * Writes saves on one background thread so the game thread only queues them. AddTask enqueues
 * under a lock on m_Tasks and pulses the thread. The thread moves all pending tasks into
 * m_SavedTasks and writes them outside the lock. When nothing new has arrived in the meantime, it
 * reports SaveComplete to SaveLoadManager and waits. Each task produces a BinaryFormatter metadata
 * file (.bin) and a compressed JSON data file (.data).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using FullSerializer;
using UnityEngine;

public class SaveThread
{
    public struct SaveTask
    {
        public string SavePath;

        public string SaveName;

        public Dictionary<string, Queue<object>> Objects;

        public byte[] Screenshot;

        public int Mode;
    }

    private Thread m_Thread;

    private Queue<SaveTask> m_Tasks = new Queue<SaveTask>();

    private Queue<SaveTask> m_SavedTasks = new Queue<SaveTask>();

    private fsSerializer m_Serializer = new fsSerializer();

    public SaveThread()
    {
        // IsBackground lets the process exit while this thread is waiting.
        m_Thread = new Thread(ThreadBody) { IsBackground = true };
        m_Thread.Start();
    }

    public void AddTask(SaveTask task)
    {
        lock (m_Tasks)
        {
            m_Tasks.Enqueue(task);
            Monitor.Pulse(m_Tasks);
        }
    }
    
    private void ThreadBody()
    {
        while (true)
        {
            // Moving the pending tasks out under the lock lets AddTask go ahead while file I/O
            // runs.
            lock (m_Tasks)
            {
                int c = m_Tasks.Count;
                for (int i = 0; i < c; i++)
                {
                    m_SavedTasks.Enqueue(m_Tasks.Dequeue());
                }
            }

            while (m_SavedTasks.Count > 0)
            {
                RunTask(m_SavedTasks.Dequeue());
            }

            // Count is checked again under the same lock that AddTask holds when it pulses. A task
            // added during writing is therefore handled on the next pass, and its pulse is not
            // lost.
            lock (m_Tasks)
            {
                if (m_Tasks.Count == 0)
                {
                    SaveLoadManager.SaveComplete();
                    Monitor.Wait(m_Tasks);
                }
            }
        }
    }

    private void RunTask(SaveTask task)
    {
        string path = Path.GetDirectoryName(task.SavePath);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // If a save with the same name and mode exists in the current chapter, its files are
        // reused and overwritten. Otherwise new GUID-named .bin and .data files are created.
        SaveLoadData save = SaveLoadManager.GetSaves().FirstOrDefault(s => s.name == task.SaveName && s.mode == task.Mode);
        string filename = save != null ? save.path : task.SavePath + ".bin";
        string datafile = save != null ? save.file : task.SavePath + ".data";
        SaveLoadData data = new SaveLoadData(task.SaveName, datafile, task.Screenshot, task.Mode, DateTime.Now, BalanceSingleton<ChaptersSettings>.instance.CurrentChapter);
        
        fsData json;
        // Serialization happens before any file is opened, so a failure leaves the existing files
        // untouched.
        fsResult serialized = m_Serializer.TrySerialize(task.Objects, out json);
        if (serialized.Failed)
        {
            Debug.LogError("Save " + task.SaveName + " not written: " + serialized.FormattedMessages);
            return;
        }

        BinaryFormatter f = new BinaryFormatter();
        using (FileStream metaStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
        {
            f.Serialize(metaStream, data.GetMeta());
        }
        using (StreamWriter dataWriter = new StreamWriter(datafile))
        {
            fsJsonPrinter.CompressedJson(json, dataWriter);
        }
    }
}
