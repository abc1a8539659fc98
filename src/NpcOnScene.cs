/*
 * Scans the scene on each event and passes when the number of NPC-to-entry matches equals the
 * length of NpcData, so an empty array always passes.
 */
using System.Collections.Generic;
//Проверка наличие нужных НПЦ на сцене
internal class NpcOnScene : QuestCondition
{
    public NPCData[] NpcData;

    public bool CheckCondition()
    {
        int count = 0;
        IEnumerable<Npc> allNpcOnScene = Misc.GetAllObjectsInScene<Npc>();
        for (int i = 0; i < NpcData.Length; i++)
            foreach (Npc npc in allNpcOnScene)
                if (npc.Data.Equals(NpcData[i]))
                    count++;

        return NpcData.Length == count;
    }
}
