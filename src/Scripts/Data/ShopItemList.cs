/*
 * Holds one shop tab's items and presentation settings, decides whether the tab is shown, and
 * orders its items in place by the tab's sort type.
 */
using System;
using UnityEngine;

public class ShopItemList
{
    public ShopItemData[] shopItems;
    public string shopTabSpriteName;
    public ShopSortType sortType;
    public Color colorTheme;
    public int order;
    public bool externalShop;

    /// <summary>
    /// External tabs need the game online and the external-shop feature available; other tabs need
    /// at least one item.
    /// </summary>
    public bool shouldDisplayTab
    {
        get
        {
            bool shouldDisplay = true;

            if( externalShop )
            {
                if( !OffLineController.isOnline || !VersionManager.IsFeatureAvailable( VersionID.externalShop ) )
                {
                    shouldDisplay = false;
                }
            }
            else if( shopItems.Length == 0 )
            {
                shouldDisplay = false;
            }

            return shouldDisplay;
        }
    }

    public void SortItems()
    {
        if( sortType == ShopSortType.PRICE )
        {
            Array.Sort( shopItems, ( l, r ) => l.cost.CompareTo( r.cost ) );
        }
        else if( sortType == ShopSortType.ID_AND_PRICE )
        {
            // Higher itemType values come first, cheapest first within a type; other sort types
            // leave the array as it is.
            Array.Sort( shopItems, ( l, r ) => l.itemType > r.itemType ? -1 : l.itemType == r.itemType ? l.cost.CompareTo( r.cost ) : 1 );
        }
    }
}
