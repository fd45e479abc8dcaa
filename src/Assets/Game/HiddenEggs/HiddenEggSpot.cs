/// <summary>
/// The places an egg can be hidden: on the map, or inside an area (the name before the last '_' tells which area).
/// Saved as its number in HIDDEN_EGGS.
/// </summary>
public enum HiddenEggSpot
{
    MAP_SPOT_1,
    MAP_SPOT_2,
    MAP_SPOT_3,
    MAP_SPOT_4,
    ARCADE_SPOT_1,
    ARCADE_SPOT_2,
    ENTRANCE_HALL_SPOT_1,
    ENTRANCE_HALL_SPOT_2,
    SHOPPING_CENTRE_SPOT_1,
    SHOPPING_CENTRE_SPOT_2,
    SHOP_DYI_SPOT_1,
    SHOP_GROSSERY_SPOT_1
}
