/// <summary>
/// Describes one inbox gift: the item it grants, its sender and transaction ids, and the sender's
/// moshling info. That info starts null and is filled in later through SetMoshlingInfo. Parse
/// builds a gift from pipe-separated data.
/// </summary>
public class GiftModel
{
    public readonly ItemType itemType;
    public readonly int itemId;
    public MoshlingInfo moshlingInfo { get; private set; }
    public readonly string senderId;
    public readonly string transactionId;
    public readonly bool isAddSenderAsFriend;

    public GiftModel(ItemType itemType, int itemId, string senderID, string transactionId, bool isAddSenderAsFriend = false)
    {
        this.itemType = itemType;
        this.itemId = itemId;
        this.senderId = senderID;
        this.transactionId = transactionId;
        this.isAddSenderAsFriend = isAddSenderAsFriend;
    }

    public void SetMoshlingInfo(MoshlingInfo moshlingInfo)
    {
        this.moshlingInfo = moshlingInfo;
    }

    public static GiftModel Parse(string transactionId, string giftData)
    {
        // Data is sender|itemType|itemId, so "abc|2|15" gives sender abc, ItemType 2 and item 15.
        // int.Parse throws on non-numeric tokens.
        string[] tokens = giftData.Split('|');

        string senderId = tokens[0];
        ItemType itemType = (ItemType)int.Parse(tokens[1]);
        int itemId = int.Parse(tokens[2]);

        GiftModel gift = new GiftModel(itemType, itemId, senderId, transactionId);
        return gift;
    }
}
