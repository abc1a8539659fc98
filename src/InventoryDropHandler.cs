/*
 * Binds the generic drop handler to inventory items, as the base for inventory drop targets.
 */
using UnityEngine.EventSystems;

public abstract class InventoryDropHandler : DropHandler<InventoryItemBase>
{}
