/// <summary>The inventory's tabs: each InventoryTab shows one; its name, lower case, is in its no-items text key.</summary>
public enum InventoryType
{
    DOORS,
    FLOORS,
    FOOD,
    FURNITURE,
    HOMES,
    MOSHLINGS,
    NEW,
    POTIONS,
    WALLPAPERS,
    WINDOWS
}
