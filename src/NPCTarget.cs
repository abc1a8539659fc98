/*
 * Strategies for choosing a partner NPC: a random filtered NPC from the current apartment, the
 * first other roomer, or one fixed NPC found by its data.
 */
using System.Linq;
using FullInspector;
using UnityEngine;

public abstract class NPCTarget
{
    public abstract Npc FindNpc(Npc npc);
}

public class NPCFindTarget : NPCTarget
{
    public bool Man = true;
    public bool Woman = true;

    public bool Child;
    public bool Animal;

    [InspectorComment("WARNING! Family filter applies to all")]
    public bool Family;

    /// <summary>
    /// The Man and Woman flags match adults only, while Child and Animal match regardless of
    /// gender.
    /// </summary>
    public override Npc FindNpc(Npc npc)
    {
        if (npc == null || npc.CurrentApatment == null)
        {
            return null;
        }

        // Candidates are available NPCs bound to the current apartment, excluding the seeker;
        // Family further limits them to roomers of the seeker's own apartment.
        var npcs = npc.CurrentApatment.GetBoundedNpcs()
                .Where(n => n != npc && n.IsAvailable())
                .Where(n => !Family || npc.apartment.roomers.Contains(n))
                .Where(n => (Man && n.Data.NpcKind == NPCData.NPCKind.Adult && n.Data.Gender == NPCData.NPCGender.Man)
                    || (Woman && n.Data.NpcKind == NPCData.NPCKind.Adult && n.Data.Gender == NPCData.NPCGender.Woman)
                    || (Child && n.Data.NpcKind == NPCData.NPCKind.Child)
                    || (Animal && n.Data.NpcKind == NPCData.NPCKind.Animal))
                .ToArray();


        return npcs.RandomElement();
    }
}

public class NPCFindRoomer : NPCTarget
{
    public override Npc FindNpc(Npc npc)
    {
        if (npc == null || npc.apartment == null)
        {
            return null;
        }

        // Returns null when the apartment has no other roomer.
        return npc.apartment.roomers.FirstOrDefault(n => n != npc);
    }
}

public class NPCPersistenTarget : NPCTarget
{
    public NPCData NPCTarget;

    public override Npc FindNpc(Npc npc)
    {
        // Searches all NPCs, ignoring availability and apartment.
        return Npc.GetAllNpcs().FirstOrDefault(n => n.Data.Equals(NPCTarget));
    }
}
