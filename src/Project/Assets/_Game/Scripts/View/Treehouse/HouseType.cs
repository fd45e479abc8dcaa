// The house the treehouse is shown as: the value saved under EQUIPPED_HOME_COLOUR (the id of the home item used).
// Red, Blue and Purple share the recolourable house (HouseColorView colours 0, 1, 2); Flair has its own house bundle.
public enum HouseType
{
    Red,
    Blue,
    Purple,
    Flair
}
