/*
 * Chooses and persists which egg spots hold today's hidden eggs, and tracks how many have been
 * found. The constructor places a new set once the stored next placement date is reached, and
 * otherwise reloads the remaining spots; it then records the non-map areas that still hold eggs.
 * Views query spots through DoEggSpotHaveHiddenEgg and report finds through CollectHiddenEgg,
 * which removes the spot and saves the remaining list. The collection lock lets one tap block the
 * others.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System.Linq;

public class HiddenEggsModel
{
	const int HIDDEN_EGGS_FORCED_ON_MAP = 2;

	public readonly int HIDDEN_EGGS_PER_DAY = 4;
	
	public int HiddenEggsFoundAmount{ get; private set;}

	private GameModel _gameModel;
	
	private List<HiddenEggSpot> _hiddenEggs;

	private List<MapScenesEnum> _hiddenEggUnvisitedArea = new List<MapScenesEnum>();
	
	public bool hasSeenTutorial;

	private bool _eggCollectionLocked;

	public HiddenEggsModel(GameModel gameModel)
	{
		Debug.Log("[HiddenEggsModel] HiddenEggsModel");
		_gameModel = gameModel;
		_hiddenEggs = new List<HiddenEggSpot>();
		if (IsTimeToPlaceHiddenEggs())
		{
			NewDayEggPlacement();
		}
		else
		{
			LoadSavedEggPlacement();
		}
		InitHiddenEggUnvisitedArea();
	}
	
	public bool DoEggSpotHaveHiddenEgg(HiddenEggSpot hiddenEggSpot)
	{
		return _hiddenEggs.Contains(hiddenEggSpot);
	}
	
	private bool IsTimeToPlaceHiddenEggs()
	{
		DateTime placementDate = GetNextPlacementDate();
		// Only calendar dates are compared. With no stored date, the default DateTime is the
		// earliest possible date, so a first run places eggs.
		return DateTimeController.ServerTime.Date >= placementDate.Date;
	}

	private DateTime GetNextPlacementDate()
	{
		string placementDateString = PersistanceSystem.GetValueFor(PersistanceKey.HIDDEN_EGGS_DATE);
		DateTime placementDate = new DateTime();
		if (!string.IsNullOrEmpty(placementDateString))
		{
			placementDate  = DateTime.Parse(placementDateString);
		}
		return placementDate;
	}

	private void SetNextPlacementDate()
	{
		// The stored date is one day after the placement time, so the first construction on or
		// after the next calendar day places a new set.
		DateTime placementDate = DateTimeController.ServerTime.AddDays(1);
		PersistanceSystem.PersistData(PersistanceKey.HIDDEN_EGGS_DATE, placementDate.ToString());
	}

	private void NewDayEggPlacement()
	{
		Debug.Log("[HiddenEggsModel] NewDayEggPlacement");
		HiddenEggsFoundAmount = 0;
		List<HiddenEggSpot> hiddenEggSpots = ((HiddenEggSpot[])Enum.GetValues(typeof(HiddenEggSpot))).Cast<HiddenEggSpot>().ToList();
		List<HiddenEggSpot> eggsOnMap = new List<HiddenEggSpot>();
		for (int i = 0; i < hiddenEggSpots.Count; i++)
		{
			if (IsEggOnMap(hiddenEggSpots[i]))
			{
				eggsOnMap.Add(hiddenEggSpots[i]);
			}
		}
		_hiddenEggs.Clear();
		// The first HIDDEN_EGGS_FORCED_ON_MAP picks come from map spots only, and the rest from
		// any spot. Every pick is removed from hiddenEggSpots, so the four spots differ and at
		// least two are on the map. This needs at least two map spots.
		for (int i = 0; i < HIDDEN_EGGS_PER_DAY; i++)
		{
			HiddenEggSpot eggSpot;
			if (i < HIDDEN_EGGS_FORCED_ON_MAP)
			{
				eggSpot = eggsOnMap[UnityEngine.Random.Range(0, eggsOnMap.Count)];
				eggsOnMap.Remove(eggSpot);
			}
			else
			{
				eggSpot = hiddenEggSpots[UnityEngine.Random.Range(0, hiddenEggSpots.Count)];
			}
			
			hiddenEggSpots.Remove(eggSpot);
			Debug.LogWarning("[HiddenEggsModel] EggSpot " + eggSpot);
			Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.HiddenEggLocation, new Dictionary<string, object> {{"hidden_egg_spot", eggSpot}}));
			_hiddenEggs.Add(eggSpot);
		}
		SaveHiddenEggs();
		SetNextPlacementDate();
	}
	
	private void SaveHiddenEggs()
	{
		Debug.Log("[HiddenEggsModel] SaveHiddenEggs");
		string eggSpotString = "";
		for (int i = 0; i < _hiddenEggs.Count; i++)
		{	
			int eggSpot = (int) _hiddenEggs[i];
			// Spots are stored as their integer values joined by commas, for example "3,7" for two
			// remaining spots; the trailing comma is trimmed afterwards.
			eggSpotString += eggSpot + ",";
		}
		eggSpotString = eggSpotString.TrimEnd(',');
		PersistanceSystem.PersistData(PersistanceKey.HIDDEN_EGGS, eggSpotString);
	}
	
	private void LoadSavedEggPlacement()
	{
		Debug.Log("[HiddenEggsModel] LoadSavedEggPlacement ");
		_hiddenEggs.Clear();
		// The found count is derived rather than stored: it starts at 4 and drops by one per saved
		// spot, so three remaining spots give 1 found.
		HiddenEggsFoundAmount = HIDDEN_EGGS_PER_DAY;
		string eggPlacement = PersistanceSystem.GetValueFor(PersistanceKey.HIDDEN_EGGS);
		Debug.LogWarning("[HiddenEggsModel] EggSpot " + eggPlacement);
		if (!string.IsNullOrEmpty(eggPlacement))
		{
			string[] eggSpotStrings = eggPlacement.Split(',');
			Debug.LogWarning("[HiddenEggsModel] EggSpot " + eggSpotStrings);
			for (int i = 0; i < eggSpotStrings.Length; i++) 
			{
				Debug.LogWarning("[HiddenEggsModel] EggSpot " + eggSpotStrings[i]);
				HiddenEggSpot eggSpot = (HiddenEggSpot)int.Parse(eggSpotStrings[i]);
				_hiddenEggs.Add(eggSpot);
				HiddenEggsFoundAmount--;
				Debug.LogWarning("[HiddenEggsModel] EggSpot " + eggSpot);
			}
		}
		Debug.Log("[HiddenEggsModel] HiddenEggsFoundAmount " + HiddenEggsFoundAmount);
	}
	
	public void CollectHiddenEgg(HiddenEggSpot eggSpot, GameObject _eggInstance)
	{
		Debug.Log("[HiddenEggsModel] CollectHiddenEgg " + eggSpot);
		int moshlingIdToHatch = _gameModel.MoshlingLibrary.MoshlingGenerator.GetMoshlingToHatch(false);
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.HiddenEggFound, new Dictionary<string, object> {{"hidden_egg_spot", eggSpot}}));
		// Removing the spot before SaveHiddenEggs means the saved list holds only unfound spots,
		// which LoadSavedEggPlacement relies on to rebuild the found count.
		_hiddenEggs.Remove(eggSpot);
		HiddenEggsFoundAmount++;
		Debug.Log("[HiddenEggsModel] HiddenEggsFoundAmount " + HiddenEggsFoundAmount);
		Singleton<EventManager>.Instance.TriggerEvent(new MoshlingRedeemedEvent(moshlingIdToHatch, _eggInstance));
		SaveHiddenEggs();
	}
	
	void InitHiddenEggUnvisitedArea()
	{
		Debug.Log("[HiddenEggsModel] InitHiddenEggUnvisitedArea");
		for (int i = 0; i < _hiddenEggs.Count; i++)
		{
			if (!IsEggOnMap(_hiddenEggs[i]))
			{
				AddToHiddenEggUnvisitedArea(_hiddenEggs[i]);
			}
		}
	}
	
	private bool IsEggOnMap(HiddenEggSpot hiddenEggSpot)
	{
		if (hiddenEggSpot.ToString().Contains("MAP_SPOT"))
		{
			return true;
		}
		return false;
	}

	void AddToHiddenEggUnvisitedArea(HiddenEggSpot hiddenEggSpot)
	{
		// Text after the last underscore is dropped, so a name such as ARCADE_SPOT_2 yields
		// ARCADE_SPOT; any unmatched prefix also falls back to ShoppingCentre.
		string mapSpotString = hiddenEggSpot.ToString().Substring(0, hiddenEggSpot.ToString().LastIndexOf('_'));
		MapScenesEnum mapSpotEnum;
		switch (mapSpotString)
		{
			case "ARCADE_SPOT":
				mapSpotEnum = MapScenesEnum.Arcade;
				break;
			case "ENTRANCE_HALL_SPOT":
				mapSpotEnum = MapScenesEnum.Treehouse;
				break;
			case "SHOPPING_CENTRE_SPOT":
			case "SHOP_DYI_SPOT":
			case "SHOP_GROSSERY_SPOT":
				mapSpotEnum = MapScenesEnum.ShoppingCentre;
				break;
			default:
				mapSpotEnum = MapScenesEnum.ShoppingCentre;
				break;
		}
		if (!_hiddenEggUnvisitedArea.Contains(mapSpotEnum))
		{
			_hiddenEggUnvisitedArea.Add(mapSpotEnum);
		}
	}
	
	public bool ShowHiddenEggHighlightsHelperOnMap()
	{
		// True only while eggs remain and none of them is on the map, that is, every remaining egg
		// is in another area.
		return _hiddenEggs.Count > 0 && AmountOfEggsOnMap() == 0;
	}
	
	int AmountOfEggsOnMap()
	{
		int eggsCount = 0;
		for (int c = 0; c < _hiddenEggs.Count; c++)
		{
			if (IsEggOnMap(_hiddenEggs[c]))
			{
				eggsCount++;
			}
		}
		return eggsCount;
	}

	public List<MapScenesEnum> GetUnvisitedHiddenEggAreas()
	{
		return _hiddenEggUnvisitedArea;
	}

	public void MarkHiddenEggAreaAsVisited(MapScenesEnum mapScenesEnum)
	{
		// Areas are cleared only while the helper condition holds, so a visit made while a map egg
		// remains leaves the list untouched.
		if (_hiddenEggUnvisitedArea.Contains(mapScenesEnum) && ShowHiddenEggHighlightsHelperOnMap())
		{
			_hiddenEggUnvisitedArea.Remove(mapScenesEnum);
		}
	}
	
	public void LockEggCollection()
	{
		_eggCollectionLocked = true;
	}
	
	public void UnLockEggCollection()
	{
		_eggCollectionLocked = false;
	}
	
	public bool IsEggCollectionLocked()
	{
		return _eggCollectionLocked;
	}
}
