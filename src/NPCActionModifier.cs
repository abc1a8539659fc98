/// <summary>
/// Pairs an NPC type id with the NPC stats set for that type.
/// </summary>
public class NPCActionModifier
{
    public NPCType.NPCTypes Id;
    public NPCStats Stats;
}
