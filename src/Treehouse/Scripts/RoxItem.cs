/// <summary>
/// Represents an amount-only item of type ROX, with id -1 and an empty sprite path.
/// </summary>
public class RoxItemModel : ItemModel
{

    public readonly int amount;

    public RoxItemModel(int amount) : base(ItemType.ROX, -1, "", "", false, false, ItemRarety.COMMON, 0, false)
    {
        this.amount = amount;
    }

    public override string GetSpriteFilePath ()
    {
        return "";
    }
}
