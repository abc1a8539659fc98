/*
 * Balance singleton that maps every Chapters value to its ChapterSettings and tracks the current
 * chapter. Setting CurrentChapter raises ChapterChanged first and then clears the cached NPC data
 * and actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ChaptersSettings : BalanceSingleton<ChaptersSettings>
{
    public enum Chapters
    {
        Main,
        BlissfulSleep
    };

    [SerializeField]
    private Chapters currentChapter;

    [SerializeField]
    private readonly Dictionary<Chapters, ChapterSettings> Settings = new Dictionary<Chapters, ChapterSettings>();

    public ChapterSettings CurrentSettings
    {
        get
        {
            // Throws KeyNotFoundException when the current chapter has no entry; OnValidate
            // reports that case.
            return Settings[CurrentChapter];
        }
    }

    public Chapters CurrentChapter
    {
        get
        {
            return currentChapter;
        }

        set
        {
            currentChapter = value;

            ChapterChanged();

            NPCData.AllNpcData = null; // clear NPCData dictionary
            NPCAction.AllNpcActions = null; // clear NPCActions dictionary
        }
    }

    /// <summary>
    /// Starts with an empty handler, so the setter can raise it without a null check.
    /// </summary>
    public event Action ChapterChanged = () => { };

    private void OnValidate()
    {
        // Logs an error when any enum value lacks an entry in Settings.
        if (System.Enum.GetValues(typeof(Chapters)).Cast<Chapters>().Any(c => !Settings.ContainsKey(c)))
            Debug.LogError("Chapters settings don't contains all chapters!");
    }
}
