/*
 * Extends the shop view with the external-shop upsell, set up only for an adopted moshling awarded
 * from a non-empty code, and shown only while an external tab is selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GrosseryShopView : ShopView
{
	[SerializeField] private ExternalShopUpsellView _externalShopUpsellView;

	public override void Setup(GameModel gameModel, Action<ShopItemData> onBuyPressed, List<ShopItemList> shopItemLists, ShopKeeperView shopKeeperView)
	{
		base.Setup(gameModel, onBuyPressed, shopItemLists, shopKeeperView);

		SetupTradingCardUpsell( gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo );
	}

	private void SetupTradingCardUpsell( MoshlingInfo moshlingInfo )
	{
		if( _externalShopUpsellView != null )
		{
			// The upsell builds its link from the moshling's code, so moshlings without one are
			// not set up.
			if( moshlingInfo.awardedFromCode && !string.IsNullOrEmpty( moshlingInfo.code ) )
			{
				_externalShopUpsellView.Setup( _gameModel, moshlingInfo as CustomMoshlingInfo );
			}
		}
	}

	protected override void OnTabChanged( ShopItemList itemList )
	{
		base.OnTabChanged( itemList );
		
		if( itemList.externalShop )
		{
			_externalShopUpsellView.Show();
		}
		else
		{
			_externalShopUpsellView.Hide();
		}
	}
}
