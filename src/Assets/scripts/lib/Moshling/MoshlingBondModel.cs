using System;
using System.Collections.Generic;

/// <summary>
/// The bond with a friend moshling, grown by the gifts sent to it from the gift room.
/// Saved in MOSHLING_BONDS ('|' between bonds) as "code#bondPoints#rewardClaimed#giftTime~giftTime...",
/// the gift times being the ticks of the gifts sent today.
/// </summary>
public class MoshlingBondModel
{
	public const int BOND_POINTS_TO_COMPLETE = 10;
	private const char SEPARATOR = '#';
	private const char GIFT_SEPARATOR = '~';

	public readonly string moshlingCode;

	public int bondPoints { get; private set; }
	public bool hasRewardBeenClaimed { get; private set; }

	private List<string> _giftsSentToday;

	public int giftsSentToday {
		get { return _giftsSentToday.Count; }
	}

	public float bondProgress {
		get { return Math.Min( 1f, (float)bondPoints / BOND_POINTS_TO_COMPLETE ); }
	}

	public MoshlingBondModel( string moshlingCode, int bondPoints, List<string> giftsSentToday, bool hasRewardBeenClaimed = false ) {
		this.moshlingCode = moshlingCode;
		this.bondPoints = bondPoints;
		this.hasRewardBeenClaimed = hasRewardBeenClaimed;
		_giftsSentToday = giftsSentToday;
		RefreshDailyLimits();
	}

	/// <summary>
	/// Forgets the gifts that were not sent today, so that the daily gift limit starts again each day.
	/// </summary>
	public void RefreshDailyLimits() {
		DateTime today = DateTime.Now.Date;
		_giftsSentToday.RemoveAll( giftTime => new DateTime( long.Parse( giftTime ) ).Date != today );
	}

	public void HandleGiftSent( ItemType itemType, int itemID, GameModel gameModel ) {
		RefreshDailyLimits();
		_giftsSentToday.Add( DateTime.Now.Ticks.ToString() );

		if( bondPoints < BOND_POINTS_TO_COMPLETE ) {
			bondPoints = Math.Min( BOND_POINTS_TO_COMPLETE, bondPoints + GetGiftBondPoints( itemType, itemID, gameModel ) );
		}
	}

	// The rarer the gift, the more it does for the bond; a moshling is the best gift of all.
	private int GetGiftBondPoints( ItemType itemType, int itemID, GameModel gameModel ) {
		if( itemType == ItemType.MOSHLING ) {
			return 4;
		}

		ItemModel itemModel = gameModel.InventoryModel.GetItemModel( itemType, itemID );
		if( itemModel == null ) {
			return 1;
		}

		switch( itemModel.rarety ) {
			case ItemRarety.UNCOMMON:
				return 2;
			case ItemRarety.RARE:
				return 3;
			case ItemRarety.UTLRA_RARE:
				return 4;
			default:
				return 1;
		}
	}

	public void SetRewardClaimed() {
		hasRewardBeenClaimed = true;
	}

	public string Serialize() {
		return string.Format( "{1}{0}{2}{0}{3}{0}{4}", SEPARATOR, moshlingCode, bondPoints, hasRewardBeenClaimed,
			string.Join( GIFT_SEPARATOR.ToString(), _giftsSentToday.ToArray() ) );
	}

	public static MoshlingBondModel Deserialize( string serializedData ) {
		string[] data = serializedData.Split( SEPARATOR );
		List<string> giftsSentToday = new List<string>();
		if( data.Length > 3 && !string.IsNullOrEmpty( data[3] ) ) {
			giftsSentToday.AddRange( data[3].Split( GIFT_SEPARATOR ) );
		}
		return new MoshlingBondModel( data[0], int.Parse( data[1] ), giftsSentToday, bool.Parse( data[2] ) );
	}
}
