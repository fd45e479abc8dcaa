/// <summary>
/// Represents an amount-only item of type SPOON, with id -1. It uses a fixed shop sprite path and a
/// fixed localization key for its name instead of the type-based ones.
/// </summary>
public class SpoonItemModel : ItemModel
{

    public readonly int amount;

    public SpoonItemModel(int amount) : base(ItemType.SPOON, -1, "", "", false, false, ItemRarety.COMMON, 0, false)
    {
        this.amount = amount;
    }

    public override string GetSpriteFilePath ()
    {
        return "Shop/Items/SpoonItem";
    }

    public override string GetDisplayName()
    {
        return LocalizationManager.GetText("item_spoon");
    }

}
