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

    // A scoop goes on an empty cone; sauce and topping go on a scoop.
    public bool CanSetIceCream => iceCreamType == NONE;
    public bool CanSetSauce => iceCreamType != NONE;
    public bool CanSetTopping => iceCreamType != NONE;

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

    // Sauce and topping switch like the cone's view: the same one again takes it off.
    public void SetSauce(int sauceID)
    {
        sauceType = sauceType == sauceID ? NONE : sauceID;
    }

    public void SetTopping(int toppingID)
    {
        toppingType = toppingType == toppingID ? NONE : toppingID;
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
