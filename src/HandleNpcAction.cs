/*
 * Pauses or resumes the NPC whose data equals Data by clearing or setting its Settler flag.
 * Nothing happens when no NPC matches.
 */
using System;
using System.Linq;
using UnityEngine;

public class HandleNpcAction : QuestAction
{
    public enum HandleNpcActionType
    {
        Pause,
        Resume
    }

    public HandleNpcActionType Type;
    public NPCData      Data;
    
    public override void Run ()
    {
        Npc Handle = Npc.GetAllNpcs().FirstOrDefault(n => n.Data.Equals(Data));
        if(Handle != null)
        {
            if(Type == HandleNpcActionType.Pause)
            {
                Handle.Settler = false;
            } else if(Type == HandleNpcActionType.Resume)
            {
                Handle.Settler = true;
            }
        }
    }
}
