/*
 * Keeps the player's moshling collection in memory and writes it back to persistent storage and
 * the cloud save. Init fills the catalogue from MoshlingsParser, then adds saved bonds, custom
 * moshlings, glumps and the saved id#amount list, and finally creates the random generator. Init
 * must run before any member that reads these collections. The unlock, gift and remove paths
 * change MoshlingModel amounts, reload the optional inventory model, save the CSV through SaveData
 * and trigger analytics events. Favourite changes work with the optional treehouse and inventory
 * models, and every persistence read or write goes through protected virtual hooks so a subclass
 * can redirect or drop it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class MoshlingLibrary {

    // Custom Moshling Ids begin with 10000
	public const int CUSTOM_MOSHLING_START_INDEX = 10000;

	/// <summary>
	/// Holds every catalogue moshling plus custom ones; custom entries use IDs from
	/// CUSTOM_MOSHLING_START_INDEX upward.
	/// </summary>
	public Dictionary<int, MoshlingModel> MoshlingDictionary { get; private set; }
	/// <summary>
	/// Distinct IDs of owned moshlings; the number of copies lives in each model's Amount.
	/// </summary>
	public List<int> MoshlingObtained { get; private set; }
	public Dictionary<int, GlumpModel > GlumpDictionary { get; private set; }
	private List<MoshlingModel> _customMoshlings;
	public Dictionary<string, MoshlingSet> MoshlingSets { get; private set; }
	private MoshlingsParser _moshlingsParser;
	private InventoryModel _inventoryModel;
	private TreehouseModel _treehouseModel;
	public RandomMoshlingGenerator MoshlingGenerator { get; private set; }

	/// <summary>
	/// Set to -1 when no newly unlocked moshling is waiting to be shown.
	/// </summary>
	public int newlyUnlockedMoshling { get; private set; }
	public MoshlingModel favouriteMoshling { get; private set; }
	/// <summary>
	/// Keyed by custom moshling code.
	/// </summary>
	public Dictionary<string, MoshlingBondModel> bondModels { get; private set; }

	//Is the player visiting someone's curio?
	public bool IsVisiting { get; protected set; }


	/// <summary>
	/// Subclasses set IsVisiting after this constructor has run.
	/// </summary>
	public MoshlingLibrary() {
		IsVisiting = false;
	}

	public void AddInventoryModel( InventoryModel inventoryModel ) {
		_inventoryModel = inventoryModel;
	}
	public void AddTreehouseModel( TreehouseModel treehouseModel ) {
		_treehouseModel = treehouseModel;
	}

	/// <summary>
	/// Custom moshlings are added to MoshlingDictionary after Parse. Bonds are parsed first because
	/// ParseCustomMoshlings adds to bondModels. Both steps come before the saved list is applied,
	/// which may hold custom IDs.
	/// </summary>
	public void Init( string serializedMoshlingData ) {
		_moshlingsParser = new MoshlingsParser();
		MoshlingDictionary = _moshlingsParser.Parse();
		MoshlingSets = _moshlingsParser.moshlingSets;

		ParseMoshlingBonds();
		ParseCustomMoshlings();

		newlyUnlockedMoshling = -1;

		var glumps = GlumpParser.Parse();
		GlumpDictionary = new Dictionary<int, GlumpModel>();
		for( int i = 0; i < glumps.Count; i++ ) {
			GlumpInfo glumpInfo = glumps[i];
			GlumpDictionary.Add( glumpInfo.glumpID, new GlumpModel( glumpInfo ) );
		}

		MoshlingObtained = new List<int>();
		// The saved format is "id#amount" entries joined by commas, for example "12#2,10000#1", as
		// written by SaveMoshlingData. A missing or non-numeric part, or an ID not in the
		// dictionary, makes int.Parse or the indexer throw.
		if( !string.IsNullOrEmpty( serializedMoshlingData ) ) {
			var moshlingData = serializedMoshlingData.Split( new char[] { ',' } );

			for( int i = 0; i < moshlingData.Length; i++ ) {
				var splitData = moshlingData[i].Split( new char[] { '#' } );
				int moshlingID = int.Parse( splitData[0] );
				MoshlingDictionary[moshlingID].InitObtained( int.Parse( splitData[1] ) );
				MoshlingObtained.Add( moshlingID );
			}
		}

		// Created only after MoshlingObtained is filled.
		MoshlingGenerator = new RandomMoshlingGenerator(this, _moshlingsParser);

		int friliesAmount = _customMoshlings.Count;
		Singleton<EventManager>.Instance.TriggerEvent( new FacebookAnalyticEvent( AnalyticNames.FriendliesAmount, new Dictionary<string, object>(), friliesAmount ));
	}

	public int GetFriendliesAmount()
	{
		return _customMoshlings.Count;
	}

	public bool IsInFriendlies( string code )
	{
		for( int i = 0; i < _customMoshlings.Count; i++ ) {
			if( _customMoshlings[i].moshlingInfo.code == code ){
				return true;
			}
		}
		return false;
	}

	#region Moshling Removal
	/// <summary>
	/// Only lowers the count while more than one copy is owned, so the last copy is never removed
	/// here. For example, Amount 3 becomes 2, while Amount 1 only logs a warning.
	/// </summary>
	private void DecreaseMoshlingQuantity( int moshlingID ) {
		Debug.Log( "[MoshlingLibrary] DecreaseMoshlingQuantity" );

		if( MoshlingDictionary[moshlingID].Amount > 1 ) {
			MoshlingDictionary[moshlingID].DecreaseAmount();
			if( _inventoryModel != null ) {
				_inventoryModel.LoadMoshlingInventory( this, PersistanceSystem.GetValueFor( PersistanceKey.TREEHOUSE_MOSHLINGS ) );
			}

			// Saves the local CSV first and then starts the cloud save.
			SaveMoshlingData();

			FirebaseUtil.SaveController.SaveUserDataNow(false);
		} else {
			Debug.LogWarning( "[MoshlingLibrary] Cannot remove Moshling from Collection!" );
		}
	}

	#endregion

	#region Moshling Get/Add

	/// <summary>
	/// This entry point is private and is reached through UnlockNewMoshling.
	/// </summary>
	private void AddMoshlingToObtained( int moshlingID, GameModel gameModel, bool markAsNewlyUnlokced = true ) {
		Debug.Log( "[MoshlingLibrary] AddMoshlingToObtainedList" );

		// The count is read before AddObtained, so a moshling already owned once counts as a
		// duplicate.
		var previousAmount = MoshlingDictionary[moshlingID].Amount;
		var wasDupe = (previousAmount >= 1);

		MoshlingDictionary[moshlingID].AddObtained();

		if( markAsNewlyUnlokced ) {
			newlyUnlockedMoshling = moshlingID;
		} else {
			newlyUnlockedMoshling = -1;
		}

		// Only the first copy adds the ID, which keeps MoshlingObtained distinct.
		if( !wasDupe ) {
			MoshlingObtained.Add( moshlingID );
		}

		// Uses gameModel's inventory rather than _inventoryModel, so a GameModel must be given.
		gameModel.InventoryModel.LoadMoshlingInventory( this, PersistanceSystem.GetValueFor( PersistanceKey.TREEHOUSE_MOSHLINGS ) );

		SaveMoshlingData();

		FirebaseUtil.SaveController.SaveUserDataNow(false);
		//GA
		var collectionAmount = GetMoshlingsObtainedAmount();
		// The reported amount counts duplicate copies.
		Singleton<EventManager>.Instance.TriggerEvent(
			new FacebookAnalyticEvent( AnalyticNames.MoshlingCollected, new Dictionary<string, object>{{ "isDupe", wasDupe }}, collectionAmount ));
	}

	public void UnlockNewMoshling(int moshlingID, GameModel gameModel, bool markAsNewlyUnlokced = true) {
		// The set count is taken before and after the unlock, and BasicSetCompleted fires only
		// when the number of sets completed without supers changes.
		var previousSetCount = CalculateSetsOfFour();

		AddMoshlingToObtained( moshlingID, gameModel, markAsNewlyUnlokced );
		MoshlingGenerator.RemoveMoshlingFromHatchBuckets( moshlingID );

		// The first moshling unlocked while no favourite exists becomes the favourite.
		if( favouriteMoshling == null ) {
			ChangeFavouriteMoshling( MoshlingDictionary[moshlingID].moshlingInfo );
		}

		var updatedSetCount = CalculateSetsOfFour();
		if( previousSetCount != updatedSetCount ) {
			Singleton<EventManager>.Instance.TriggerEvent(
				new FacebookAnalyticEvent( AnalyticNames.BasicSetCompleted, new Dictionary<string, object>{}, null ));
		}
	}

	public void ForceUnlockNewSuperMoshling( int moshlingID, GameModel gameModel, bool markAsNewlyUnlokced = true ) {
		Debug.Log( "[MoshlingLibrary] **SPECIAL** ForceUnlockNewSuperMoshling for Cheats/QR codes" );
		// Always marks the moshling as newly unlocked, whatever markAsNewlyUnlokced holds.
		UnlockNewMoshling( moshlingID, gameModel, true );
		gameModel.EggInventory.ForceAwardSuperMoshling( moshlingID );
	}

	public MoshlingInfo GetMoshlingInfo( int ID )
    {
	    return MoshlingDictionary[ID].moshlingInfo;
    }
	public MoshlingModel GetMoshlingModel( int moshlingID ) {
		return MoshlingDictionary[moshlingID];
	}

	public int GetMoshlingCount( int moshlingID ) {
		return MoshlingDictionary[moshlingID].Amount;
	}

	#endregion

    public void GiftMoshling(int moshlingID, GameModel gameModel)
    {
        DecreaseMoshlingQuantity(moshlingID);
    }

    /// <summary>
    /// Writes "id#amount" for each obtained model in dictionary order. When nothing is obtained,
    /// the empty string is saved.
    /// </summary>
    public void SaveMoshlingData() {
		StringBuilder csv = new StringBuilder();
		var enumerator = MoshlingDictionary.GetEnumerator();
		while( enumerator.MoveNext() ) {
			MoshlingModel moshlingModel = enumerator.Current.Value as MoshlingModel;
			if( moshlingModel.Obtained ) {
				csv.Append( moshlingModel.SerializeSaveData() );
				csv.Append( "," );
			}
		}

		// Remove Last ','
		if( csv.Length > 0 ) {
			csv.Remove( csv.Length - 1, 1 );
		}
		SaveData( PersistanceKey.MOSHLING_DATA_2, csv.ToString() );
	}

	#region Remove, destroy, abandon Moshlings

	/// <summary>
	/// Does nothing at all unless a treehouse model was added.
	/// </summary>
	public void RemoveFriendyMoshling( MoshlingModel moshlingModel, GameModel gameModel ) {
		Debug.Log( "[MoshlingLibrary] RemoveFriendyMoshling" );

		if( _treehouseModel != null ) {
			string moshlingCode = moshlingModel.moshlingInfo.code;

			// Remove from rooms
			_treehouseModel.RemoveMoshlingFromAllRooms( moshlingModel.moshlingInfo.moshlingID );
			_treehouseModel.Serialize();
			_treehouseModel.needsModel.SerializeAndSave();

			// The bond entry, the obtained entry and the dictionary entry are all dropped, and
			// each store is saved afterwards.
			_customMoshlings.Remove( moshlingModel );
			if( bondModels.ContainsKey( moshlingCode ) ) {
				bondModels.Remove( moshlingCode );
			}
			PersistMoshlingBonds();

			MoshlingObtained.Remove( moshlingModel.moshlingInfo.moshlingID );
			MoshlingDictionary.Remove( moshlingModel.moshlingInfo.moshlingID );

			SaveCustomMoshlingData();
			SaveMoshlingData();

			// The inventory is reloaded after the dictionary removal, so it no longer lists this
			// moshling.
			if( _inventoryModel != null ) {
				_inventoryModel.LoadMoshlingInventory( this, PersistanceSystem.GetValueFor( PersistanceKey.TREEHOUSE_MOSHLINGS ) );
			}

			// Update Redeemed Shape Codes
			gameModel.RedeemedShapeCodes.Remove( moshlingCode );
			PersistanceSystem.PersistData( PersistanceKey.REDEEMED_CODES, gameModel.RedeemedShapeCodes.ToArray(), "," );

			Singleton<EventManager>.Instance.TriggerEvent( new LoadPlayAreaEvent( "MoshlingCollection", new object[] { null, "Map" } ) );

			FirebaseUtil.SaveController.SaveUserDataNow(false);
		}
	}

	public void RemoveMoshling( int moshlingID ) {
		DecreaseMoshlingQuantity( moshlingID );
	}

	#endregion

	#region Moshling List util

	/// <summary>
	/// Gets all moshlings in game.
	/// </summary>
	/// <returns>The all moshlings in game.</returns>
	public List<int> GetAllMoshlingsInGame() {
		return new List<int>( MoshlingDictionary.Keys );
	}

	/// <summary>
	/// Returns owned IDs followed by the generator's pre-chosen pool.
	/// </summary>
	public List<int> GetDownloadedMoshlings() {
		var copy = new List<int>();
		copy.AddRange( MoshlingObtained );
		copy.AddRange( MoshlingGenerator.preChosenUniqueMoshlingPool );
		return copy;
	}

	/// <summary>
	/// Gets the moshlings obtained amount.
	/// </summary>
	/// <returns>The moshlings obtained amount.</returns>
	public int GetMoshlingsObtainedAmount() {
		// Sums copies rather than distinct IDs; for example, Amount 2 and Amount 1 give 3.
		int amount = 0;
		for( int i = 0; i < MoshlingObtained.Count; i++ ) {
			amount += GetMoshlingModel( MoshlingObtained[i] ).Amount;
		}
		return amount;
	}

	/// <summary>
	/// Gets the moshlings obtained.
	/// </summary>
	/// <returns>The moshlings obtained.</returns>
	/// <param name="withDuplicates">If set to <c>true</c> with duplicates.</param>
	public List<MoshlingModel> GetObtainedMoshlings( bool withDuplicates = true ) {
		var copy = new List<MoshlingModel>();

		for( int i = 0; i < MoshlingObtained.Count; i++ ) {
			var moshlingModel = GetMoshlingModel( MoshlingObtained[i] );
			// With duplicates, the same model reference is added Amount times.
			if (withDuplicates) {
				for( int j = 0; j < moshlingModel.Amount; j++ ) {
					copy.Add( moshlingModel );
				}
			} else {
				copy.Add( moshlingModel );
			}
		}

		return copy;
	}

	public MoshlingModel GetCustomMoshling( string customMoshlingCode ) {
		for( int i = 0; i < _customMoshlings.Count; i++ ) {
			MoshlingModel model = _customMoshlings[i];
			if( model.moshlingInfo.code == customMoshlingCode ) {
				return model;
			}
		}
		return null;
	}
	/// <summary>
	/// Gets the custom moshlings.
	/// </summary>
	/// <returns>The custom moshlings.</returns>
	public  List<MoshlingModel> GetCustomMoshlings() {
		var copy = new List<MoshlingModel>();
		for( int i = 0; i < _customMoshlings.Count; i++ ) {
			// Returns the dictionary's model for each custom ID.
			copy.Add( MoshlingDictionary[ _customMoshlings[i].moshlingInfo.moshlingID ] );
		}
		return copy;
	}

	#endregion

	#region Custom Moshlings

	/// <summary>
	/// For LoadingScreenHandler
	/// </summary>
	/// <returns>The loading screen moshling.</returns>
	public MoshlingInfo ChooseLoadingScreenMoshling() {
		// Picks uniformly from all keys, custom ones included.
		var keys = new List<int>(MoshlingDictionary.Keys);
		return GetMoshlingInfo( keys.RandomValue() );
	}

	public int AddCustomMoshling( string moshlingName,
		int speciesPart1, int speciesPart2,
		int customType, int colourMap,
		int likesID, int dislikesID, string code) {
		Debug.Log( "[MoshlingLibrary]  adding custom Moshlling" );

		// When the code already exists, the existing ID is returned and nothing is created.
		for( int i = 0; i < _customMoshlings.Count; i++ ) {
			var customMoshling = _customMoshlings[i].moshlingInfo;
			if( customMoshling.code == code ) {
				return customMoshling.moshlingID;
			}
		}

		// Create new MoshlingID
		int newMoshlingID;
		if( _customMoshlings.Count == 0 ) {
			Debug.LogWarning( "[MoshlingLibrary]  adding First Moshlling" );
			newMoshlingID = CUSTOM_MOSHLING_START_INDEX;
		} else {
			// The new ID is the highest custom ID plus one. For example, existing IDs 10000 and
			// 10003 give 10004, and with no custom moshlings the result is 10000.
			int maxID = CUSTOM_MOSHLING_START_INDEX;
			for( int i = 0; i < _customMoshlings.Count; i++ ) {
				if( _customMoshlings[i].moshlingInfo.moshlingID > maxID ) {
					maxID = _customMoshlings[i].moshlingInfo.moshlingID;
				}
			}
			newMoshlingID = maxID + 1;
		}
		Debug.Log( " ** New CustomID **" + newMoshlingID );
		MoshlingInfo customMoshlingInfo = new CustomMoshlingInfo( newMoshlingID, moshlingName, false, speciesPart1, speciesPart2, likesID, dislikesID, customType, colourMap, code );
		// The new model starts with Amount 0 and is not obtained.
		MoshlingModel moshlingModel = new MoshlingModel( customMoshlingInfo );
		_customMoshlings.Add( moshlingModel );
		MoshlingDictionary.Add( customMoshlingInfo.moshlingID, moshlingModel );

		SaveCustomMoshlingData();

		// Bond Model
		bondModels.Add( customMoshlingInfo.code, new MoshlingBondModel( customMoshlingInfo.code, 0, new List<string>() ) );

		return newMoshlingID;
	}

	private void SaveCustomMoshlingData() {
		string[] serialized = new string[_customMoshlings.Count];
		for( int i = 0; i < _customMoshlings.Count; i++ ) {
			// Every entry in _customMoshlings is expected to hold a CustomMoshlingInfo.
			serialized[i] = (_customMoshlings[i].moshlingInfo as CustomMoshlingInfo).Serialize();
		}

		SaveData( PersistanceKey.CUSTOM_MOSHLINGS, serialized );
	}

	#endregion

	#region New Unlocked

	public bool HasUnlockedMoshling( int moshlingID ) {
		return MoshlingDictionary[moshlingID].Obtained;
	}

	public void MarkNewlyUnlockedMoshlingAsSeen() {
		this.newlyUnlockedMoshling = -1;
	}

	public void InitFavouriteMoshling( MoshlingModel adoptedMoshling) {
		int favouriteID = -1;
		// Missing or non-numeric saved data falls back to -1, and then the adopted moshling
		// becomes the favourite.
		if( !int.TryParse( GetFavouriteStringData(), out favouriteID ) ) { favouriteID = -1; }

		// favouriteMoshling is set before ChangeFavouriteMoshling runs, so that call takes its
		// non-null branch with the same model.
		if (favouriteID != -1) {
			favouriteMoshling = GetMoshlingModel (favouriteID);
			ChangeFavouriteMoshling (favouriteMoshling.moshlingInfo);
		} else {
			favouriteMoshling = adoptedMoshling; 
			ChangeFavouriteMoshling (favouriteMoshling.moshlingInfo);
		}
	}

	public void ChangeFavouriteMoshling( MoshlingInfo moshlingInfo ) {
		// True only when the ID equals CUSTOM_MOSHLING_START_INDEX exactly, for example 10000 but
		// not 10001.
		bool isCustom = moshlingInfo.moshlingID == CUSTOM_MOSHLING_START_INDEX;

		// The old favourite goes back to the inventory, except when visiting. The analytics event
		// fires only when a favourite already existed.
		if( favouriteMoshling != null ) {
			// Put the old one back in the inventory!
			if( !IsVisiting && _inventoryModel != null ) {
				_inventoryModel.AddFavoriteMoshlingBackToInventory( favouriteMoshling );
			}
			//GA
			Singleton<EventManager>.Instance.TriggerEvent(
				new FacebookAnalyticEvent( AnalyticNames.FavoriteMoshlingChanged, new Dictionary<string, object>{
					{ "isCustom", isCustom },
					{ "id", moshlingInfo.moshlingID }
				}, null ));
		}

		favouriteMoshling = MoshlingDictionary[moshlingInfo.moshlingID];
		SaveData( PersistanceKey.FAVOURITE_MOSHLING, moshlingInfo.moshlingID.ToString() );
		bool isLastInstanceInTreehouse = false;

		// A custom favourite keeps isLastInstanceInTreehouse false.
		if( !isCustom ) {
			var moshlingCount = GetMoshlingCount( moshlingInfo.moshlingID );
			// With several copies, the flag is true only when every copy is placed in rooms. For
			// example, 3 owned with 3 in rooms gives true, and 3 owned with 2 in rooms gives
			// false. A single copy always gives true.
			if( moshlingCount > 1 ) {
				// If this is NOT the last instance of this Favourite Moshling, then we need to make sure the Treehouse model removes it from any rooms!
				int moshlingCountInTreehouse = 0;
				if( _treehouseModel != null ) {
					moshlingCountInTreehouse = _treehouseModel.GetMoshlingAmountInAllRooms( moshlingInfo.moshlingID );
				}

				if( moshlingCountInTreehouse == moshlingCount ) {
					isLastInstanceInTreehouse = true;
				} else {
					isLastInstanceInTreehouse = false;
				}
			} else {
				isLastInstanceInTreehouse = true;
			}
		}

		// Force remove from Treehouse Rooms
		if( _treehouseModel != null ) {
			_treehouseModel.UpdateFavouriteMoshling( moshlingInfo.moshlingID, isLastInstanceInTreehouse );
		}

		// Reset Favourite inventory
		if( !IsVisiting && _inventoryModel != null ) {
			_inventoryModel.LoadMoshlingInventory( this, PersistanceSystem.GetValueFor( PersistanceKey.TREEHOUSE_MOSHLINGS ) );
		}
	}

	/// <summary>
	/// A set of 4
	/// </summary>
	/// <returns>The sets of four.</returns>
	public int CalculateSetsOfFour() {
		// Counts sets in which every non-super member is obtained.
		int amount = 0;

		var e = MoshlingSets.GetEnumerator();

		while( e.MoveNext() ) {
			if( e.Current.Value.completedNoSuper ) {
				amount++;
			}
		}
		return amount;
	}


	/// <summary>
	/// Counts sets in which every member, super ones included, is obtained.
	/// </summary>
	public int GetSuperMoshlingsUnlocked() {
		int amount = 0;

		var e = MoshlingSets.GetEnumerator();

		while( e.MoveNext() ) {
			if( e.Current.Value.completedWithSuper ) {
				amount++;
			}
		}
		return amount;
	}

	#endregion

	// Show only moshlings you own, and always show favourite at beginning of list.
	public List<int> PickMoshlingsToShow(int amount, bool needsToBeUnlocked = true) {
		// amountLeft never changes, so it stays equal to amount for the whole method.
		int amountLeft = amount;
		List<int> moshlingsSelectedTemp = new List<int>();
		List<int> pool = new List<int> ();
		pool.AddRange(MoshlingObtained);
		// The generator's pre-chosen pool is added only when owned IDs number fewer than amount.
		if (pool.Count < amountLeft) {
			pool.AddRange(MoshlingGenerator.preChosenUniqueMoshlingPool);
		}
		// The favourite always goes first in the list, and the final shuffle moves it.
		pool.Remove(favouriteMoshling.moshlingInfo.moshlingID);
        
		moshlingsSelectedTemp.Add(favouriteMoshling.moshlingInfo.moshlingID);
		for (int i = 1; i < amount; i++) {
			int typeID = pool.RandomValue();
			moshlingsSelectedTemp.Add(typeID);
			// Picks are removed only while the pool holds at least amount IDs, so a small pool can
			// repeat an ID. For example, with amount 3 and 4 IDs left after the favourite, both
			// picks are removed.
			if (pool.Count >= amountLeft)
				pool.Remove(typeID);
		}
		moshlingsSelectedTemp.Shuffle();
		return moshlingsSelectedTemp;

	}

	/// <summary>
	/// Entries are '|' separated, and a repeated moshlingCode makes Add throw.
	/// </summary>
	void ParseMoshlingBonds() {
		bondModels = new Dictionary<string, MoshlingBondModel>();
		var serializedMoshlingBonds = GetMoshlingBondsStringData();
		if( !string.IsNullOrEmpty( serializedMoshlingBonds ) ) {
			var moshlingBonds = serializedMoshlingBonds.Split( new char[] {'|'} );

			for( int i = 0; i < moshlingBonds.Length; i++ ) {
				MoshlingBondModel moshlingBondModel = MoshlingBondModel.Deserialize( moshlingBonds[i] );
				bondModels.Add( moshlingBondModel.moshlingCode, moshlingBondModel );
			}
		}
	}

	/// <summary>
	/// Writes the '|' joined format that ParseMoshlingBonds reads.
	/// </summary>
	public void PersistMoshlingBonds() {
		List<string> serializedBondModels = new List<string>();
		var enumerator = bondModels.GetEnumerator();
		while (enumerator.MoveNext()) {
			serializedBondModels.Add(enumerator.Current.Value.Serialize());
		}
		SaveData(PersistanceKey.MOSHLING_BONDS, string.Join("|", serializedBondModels.ToArray()));
	}

    public GlumpInfo GetRandomGlumpInfo()
    {
        var glumpKeys = new List<int>(GlumpDictionary.Keys);
        // The integer Random.Range excludes its upper bound, so every index is valid; an empty
        // glump dictionary throws.
        var rand = UnityEngine.Random.Range(0, glumpKeys.Count);
        return GlumpDictionary[glumpKeys[rand]].glumpInfo;
    }

    /// <summary>
    /// MoshlingDictionary and bondModels must already exist, as Init arranges.
    /// </summary>
    private void ParseCustomMoshlings() {
		_customMoshlings = new List<MoshlingModel>();
		string customMoshlingsSerialized = GetCustomMoshlingsStringData();
		if( !string.IsNullOrEmpty( customMoshlingsSerialized ) ) {
			var customMoshlingData = customMoshlingsSerialized.Split( new char[] {','} );

			for( int i = 0; i < customMoshlingData.Length; i++ ) {
				var value = customMoshlingData[i];

				CustomMoshlingInfo customMoshlingInfo = CustomMoshlingInfo.Deserialize( value );
				MoshlingModel moshlingModel = new MoshlingModel( customMoshlingInfo );
				_customMoshlings.Add( moshlingModel );
				// A custom ID that is already in the dictionary throws.
				MoshlingDictionary.Add( customMoshlingInfo.moshlingID, moshlingModel );

				// A bond is created only for codes that have no saved bond.
				if( !bondModels.ContainsKey( customMoshlingInfo.code ) ) {
					bondModels.Add( customMoshlingInfo.code, new MoshlingBondModel( customMoshlingInfo.code, 0, new List<string>() ) );
				}
			}
		}
	}



	#region PersistData

	/// <summary>
	/// Array values are stored joined by commas.
	/// </summary>
	protected virtual void SaveData( PersistanceKey persistanceKey, string[] value ) {
		PersistanceSystem.PersistData( persistanceKey, value, ",");
	}

	protected virtual void SaveData( PersistanceKey persistanceKey, string value ) {
		PersistanceSystem.PersistData( persistanceKey, value );
	}

	protected virtual string GetCustomMoshlingsStringData() {
		return PersistanceSystem.GetValueFor( PersistanceKey.CUSTOM_MOSHLINGS );
	}

	protected virtual string GetMoshlingBondsStringData() {
		return PersistanceSystem.GetValueFor( PersistanceKey.MOSHLING_BONDS );
	}

	protected virtual string GetFavouriteStringData() {
		return PersistanceSystem.GetValueFor( PersistanceKey.FAVOURITE_MOSHLING );
	}

	#endregion


	#region For adopted moshlings (and maybe more)
	/// <summary>
	/// The num times we have redeemed an adopted moshling code. This ensures our new codes random (pick from 3 shapes)
	/// </summary>
	public virtual void SaveAdoptedMoshlingRedemptionsCount( int redemptionCount ) {
		// Stored as a decimal string.
		PersistanceSystem.PersistData( PersistanceKey.ADOPTED_MOSHLING_REDEMPTIONS, redemptionCount.ToString() );
	}

	/// <summary>
	/// The num times we have redeemed an adopted moshling code. This ensures our new codes random (pick from 3 shapes)
	/// </summary>
	public virtual int GetAdoptedMoshlingRedemptionsCount() {
		// int.Parse throws if the stored value is not a number.
		return int.Parse( PersistanceSystem.GetValueFor( PersistanceKey.ADOPTED_MOSHLING_REDEMPTIONS ) );
	}

	/// <summary>
	/// Returns the model with the first custom ID, or null if that ID is absent.
	/// </summary>
	public MoshlingModel GetAdoptedMoshling() {
		if( MoshlingDictionary.ContainsKey( CUSTOM_MOSHLING_START_INDEX ) ) {
			return MoshlingDictionary[CUSTOM_MOSHLING_START_INDEX];
		}
		return null;
	}

	#endregion

}
