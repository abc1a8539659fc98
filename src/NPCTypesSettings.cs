/// <summary>
/// Balance asset holding the list of NPC type definitions.
/// </summary>
public class NPCTypesSettings : BalanceObject
{
    public NPCType[] Types;
}
