/*
 * Scans the scene on each event and passes when every entry of NpcData has an NPC on the scene
 * (two NPCs of one entry count once), so an empty array always passes.
 */
using System.Collections.Generic;
using System.Linq;
//Проверка наличие нужных НПЦ на сцене
internal class NpcOnScene : QuestCondition
{
    public NPCData[] NpcData;

    public bool CheckCondition()
    {
        int count = 0;
        IEnumerable<Npc> allNpcOnScene = Misc.GetAllObjectsInScene<Npc>();
        for (int i = 0; i < NpcData.Length; i++)
            if (allNpcOnScene.Any(npc => npc.Data.Equals(NpcData[i])))
                count++;

        return NpcData.Length == count;
    }
}
