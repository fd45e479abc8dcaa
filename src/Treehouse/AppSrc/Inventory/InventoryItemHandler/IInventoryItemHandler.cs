using System.Collections.Generic;

/// <summary>What an inventory tab does with its items: sets up for the tab's items, wires each loaded icon, and lets go.</summary>
public interface IInventoryItemHandler
{
    void Setup(InventoryView inventoryView, List<ItemModel> inventoryItems);
    void LoadItem(ItemModel itemModel, InventoryItemIconView itemView);
    void Destroy();
}
