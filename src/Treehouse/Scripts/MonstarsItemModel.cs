/// <summary>
/// Represents an amount-only item of type MONSTARS, with id -1 and an empty sprite path.
/// </summary>
public class MonstarsItemModel : ItemModel
{

    public readonly int amount;

    public MonstarsItemModel(int amount) : base(ItemType.MONSTARS, -1, "", "", false, false, ItemRarety.COMMON, 0, false)
    {
        this.amount = amount;
    }

    public override string GetSpriteFilePath ()
    {
        return "";
    }
}
