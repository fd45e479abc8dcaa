/// <summary>
/// Wraps a GiftModel as a gift-type item whose base values are fixed placeholders.
/// </summary>
public class GiftItemModel : ItemModel {
    public readonly GiftModel giftModel;

    public GiftItemModel(GiftModel giftModel) : base(ItemType.GIFT, 0, "0", "0", false, true, ItemRarety.COMMON, 0, false, 0) {
        this.giftModel = giftModel;
    }
}
