/// <summary>
/// An ice cream cone: the scoop, and the sauce and topping on it (-1 where there is none).
/// The cone being built by the player and each customer's order are both one of these.
/// </summary>
public class IceCreamConeModel
{
    private const int NONE = -1;

    public int iceCreamType { get; private set; }
    public int sauceType { get; private set; }
    public int toppingType { get; private set; }

    // One scoop on the cone; then one sauce and one topping on the scoop.
    public bool CanSetIceCream => iceCreamType == NONE;
    public bool CanSetSauce => iceCreamType != NONE && sauceType == NONE;
    public bool CanSetTopping => iceCreamType != NONE && toppingType == NONE;

    public IceCreamConeModel()
    {
        Reset();
    }

    public void Reset()
    {
        iceCreamType = NONE;
        sauceType = NONE;
        toppingType = NONE;
    }

    public void SetIceCream(int iceCreamID)
    {
        iceCreamType = iceCreamID;
    }

    public void SetSauce(int sauceID)
    {
        sauceType = sauceID;
    }

    public void SetTopping(int toppingID)
    {
        toppingType = toppingID;
    }

    /// <summary>The number of ingredients on the cone.</summary>
    public int CalculateComplexity()
    {
        int complexity = iceCreamType != NONE ? 1 : 0;
        if (sauceType != NONE)
        {
            complexity++;
        }
        if (toppingType != NONE)
        {
            complexity++;
        }
        return complexity;
    }

    public override bool Equals(object obj)
    {
        var other = obj as IceCreamConeModel;
        return other != null
            && other.iceCreamType == iceCreamType
            && other.sauceType == sauceType
            && other.toppingType == toppingType;
    }

    public override int GetHashCode()
    {
        return (iceCreamType * 31 + sauceType) * 31 + toppingType;
    }
}
