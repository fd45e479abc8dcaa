/*
 * One shop tab button showing a ShopItemList's icon and colour; pressing it disables the button
 * and reports the list to the owner.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopTabView : MonoBehaviour 
{
	[SerializeField] private Image _iconImage;
	[SerializeField] private Image _tabBackground;

	private ShopItemList _shopItemList;
    private Action<ShopItemList> _onTabPressed;

	public ShopItemList GetShopItemList { get { return _shopItemList; } }

    public void Setup(ShopItemList shopItemList, SpriteAtlasModel tabsIconModel, Action<ShopItemList> onTabPressed)
	{
		_shopItemList = shopItemList;
        _onTabPressed = onTabPressed;
        
		_iconImage.sprite = GetSprite(_shopItemList.shopTabSpriteName, tabsIconModel);
		_tabBackground.color = shopItemList.colorTheme;

        GetComponent<Button>().onClick.AddListener(HandleTabPressed);
    }

	/// <summary>
	/// Linear search by sprite name; returns null if no sprite matches.
	/// </summary>
	private Sprite GetSprite(string name, SpriteAtlasModel tabsIconModel)
    {
        for (int i = 0; i < tabsIconModel.spriteNames.Length; i++)
        {
            if (tabsIconModel.spriteNames[i].name == name)
            {
                return tabsIconModel.spriteNames[i];
            }
        }

        return null;
    }

    public void HandleTabPressed()
    {
        // Disables the button before the callback runs.
        ToggleActive(true);
        _onTabPressed(_shopItemList);
    }

    /// <summary>
    /// Inverted: an active tab is made non-interactable so it cannot be pressed again.
    /// </summary>
    public void ToggleActive(bool active)
    {
        GetComponent<Button>().interactable = !active;
    }
}
