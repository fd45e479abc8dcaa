/// <summary>
/// The three ingredient kinds of a cone take the values 0 to 2 in declaration order.
/// </summary>
public enum IngredientType
{
    ICE_CREAM,
    SAUCE,
    TOPPING
}
