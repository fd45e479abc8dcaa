/*
 * Fills one wheel segment with its prize and manages the segment's tint. init shows either the rox
 * amount or an item image, picking a spoon, moshling or regular item sprite. It highlights
 * normal-tier panels marked as highlighted. WheelView later calls SetPanelWinningPanel and
 * ResetPanelColor to blink the winning segment.
 */
using UnityEngine;
using UnityEngine.UI;

public class WheelPanelView : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _panel;
    
    [SerializeField] private GameObject _roxPrize;
    
    [SerializeField] private Text _roxAmountLabel;
    
    [SerializeField] private GameObject _itemPrize;
    
    [SerializeField] private Image _itemImage;
    
    public void init(WheelItemModel wheelItemModel, bool isSuscriberPanel)
    {
        // Checks run in order: spoon, then rox, then moshling, then any other item. ItemModel is
        // read only when the prize is neither a spoon nor rox.
        if (wheelItemModel.IsSpoon)
        {
            _roxPrize.SetActive(false);
            _itemPrize.SetActive(true);
            _itemImage.sprite = GetSpoonSprite();
        } else if (wheelItemModel.Isrox)
        {
            _itemPrize.SetActive(false);
            _roxPrize.SetActive(true);
            _roxAmountLabel.text = wheelItemModel.RoxAmount.ToString();
        }
        else if (wheelItemModel.ItemModel.type == ItemType.MOSHLING)
        {
            _roxPrize.SetActive(false);
            _itemPrize.SetActive(true);
            _itemImage.sprite = GetMoshlingSprite(wheelItemModel.ItemModel);
        }
        else
        {
            _roxPrize.SetActive(false);
            _itemPrize.SetActive(true);
            _itemImage.sprite = GetSprite(wheelItemModel.ItemModel);
        }

        // Only the normal-tier panel gets the highlight tint. Subscriber panels keep their default
        // color.
        if (!isSuscriberPanel && wheelItemModel.IsHighlighted)
        {
            //If this is the default tier
            HighLightPanel();
        }
    }

    private Sprite GetSprite(ItemModel itemModel)
    {
        return ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
    }

    private Sprite GetMoshlingSprite(ItemModel itemModel)
    {
        return MoshlingLoader.GetThumbnail(itemModel.sprite);
    }

    private Sprite GetSpoonSprite()
    {
        return ItemLoader.GetSprite("Shop/Items/SpoonItem");
    }

    private void HighLightPanel()
    {
        // Color channels are given in 0–255 form and divided by 255, because Color expects values
        // from 0 to 1.
        _panel.color = new Color(186f / 255f, 235f / 255f, 1f);
    }

    public void SetPanelWinningPanel()
    {
        _panel.color = new Color(227f / 255f, 1f, 60f / 255f);
    }

    public void ResetPanelColor()
    {
        // Plain white, which applies no tint to the panel sprite.
        _panel.color = new Color(1,1,1);
    }
}
