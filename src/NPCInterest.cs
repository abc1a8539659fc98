/// <summary>
/// Groups the inventory items and NPC actions of one interest; both arrays start empty.
/// </summary>
public class NPCInterest : BalanceObject
{
    public string Comment;
    public string Desription;
    public InventoryItem[] InventoryItems = new InventoryItem[0];
    public NPCAction[] Actions = new NPCAction[0];
}
