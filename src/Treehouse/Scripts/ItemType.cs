/// <summary>Saved as its number in the inventory ("type-ids#...").</summary>
public enum ItemType
{
    DECORATION,
    FOOD,
    FURNITURE,
    DECORATION_DOOR,
    DECORATION_FLOOR,
    DECORATION_WALL,
    DECORATION_WINDOW,
    MOSHLING,
    POTION,
    ROX,
    SPOON,
    HOME_UPGRADE_FLOOR,
    HOME_UPGRADE_COLOUR,
    TREASURE_CHEST,
    GIFT,
    MONSTARS
}
