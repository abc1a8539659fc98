/*
 * Tracks which sides of Page have been viewed, matched by name, and completes once every side that
 * Face and Back require is seen; the flags are saved.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ReadMailCondition : QuestCondition
{
    public readonly GameObject Page;
    public readonly bool Face = true;
    public readonly bool Back;

    private bool faceViewed;
    private bool backViewed;

    public bool CheckCondition(string pageName, bool faceSide)
    {
        if (pageName.Equals(Page.name))
        {
            if (faceSide)
            {
                faceViewed = true;
            }
            else
            {
                backViewed = true;
            }
        }

        // With the defaults, Face true and Back false, viewing the front alone is enough.
        return (!Face || faceViewed) && (!Back || backViewed);
    }

    public override void OnSave(Queue<object> data)
    {
        base.OnSave(data);
        data.Enqueue(faceViewed);
        data.Enqueue(backViewed);
    }

    public override void OnLoad(Queue<object> data)
    {
        base.OnLoad(data);
        faceViewed = (bool)data.Dequeue();
        backViewed = (bool)data.Dequeue();
    }
}
