/*
 * Represents an inventory item placed in a treehouse room; it is draggable except while visiting.
 * It is saved as text: the item's own serialized form, then local x and y, joined by '@'.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class TreehouseRoomItem : DraggableObject
{
    public ItemModel itemModel;
    private bool _isVisiting;

    public void Setup(ItemModel itemModel, bool startDragging, bool isVisiting = false)
    {
        _isVisiting = isVisiting;
        this.itemModel = itemModel;

        Image backgroundImage = gameObject.GetComponent<Image>();

        if (backgroundImage != null)
        {
            backgroundImage.SetNativeSize();
        }

        dragging = startDragging;
        // Update runs once right away, so the dragging state takes effect before the next frame.
        Update();
    }

    public override void Update()
    {
        // While visiting, the base drag handling is skipped entirely.
        if (!_isVisiting)
        {
            base.Update();
        }
    }

    public string Serialize()
    {
        return string.Format(CultureInfo.InvariantCulture, "{1}{0}{2}{0}{3}", "@", itemModel.Serialize(),
            transform.localPosition.x, transform.localPosition.y);
    }

    public void Deserialize(string data, InventoryModel itemInventory, bool isVisiting)
    {
        // Null or empty data leaves the object unchanged.
        if (!string.IsNullOrEmpty(data))
        {
            string[] dataLevels = data.Split('@');
            string[] itemData = dataLevels[0].Split('§');
            ItemType itemType = (ItemType) int.Parse(itemData[0]);
            int itemID = int.Parse(itemData[1]);
            ItemModel itemModel = itemInventory.GetItemModel(itemType, itemID);

            gameObject.GetComponent<Image>().sprite = ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
            Setup(itemModel, false, isVisiting);

            // The position fields are parsed with the same invariant culture that Serialize writes
            // with.
            Vector3 position = new Vector3(float.Parse(dataLevels[1], CultureInfo.InvariantCulture), float.Parse(dataLevels[2], CultureInfo.InvariantCulture), 0);
            transform.localPosition = position;
        }
    }
}
