/// <summary>Which side a page of inventory items slides in from (and the old page out to), or none.</summary>
public enum InventoryAnimation
{
    FROM_LEFT,
    FROM_RIGHT,
    NONE
}
