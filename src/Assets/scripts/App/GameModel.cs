/*
 * Builds the whole game state at start-up by reading saved strings from PersistanceSystem and
 * handing them to each sub-model, then keeps the lists of redeemed codes and persists additions to
 * them. The order inside the constructor matters: libraries are created before the inventories and
 * models that take them. The adopted moshling is settled before InventoryModel and TreehouseModel
 * are built, and those two are then registered back on MoshlingLibrary. Friends are derived by
 * matching custom moshlings against redeemed shape codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

public class GameModel
{
    public ItemLibrary ItemLibrary { get; private set; }
    public TreasureChestLibrary TreasureChestLibrary { get; private set; }
    public MoshlingLibrary MoshlingLibrary { get; private set; }
    public MoshlingHappinessModel HappinessModel { get; private set; }

    public EggInventory EggInventory { get; private set; }

    public InventoryModel InventoryModel { get; private set; }

    public TreehouseModel TreehouseModel { get; private set; }

    public LockedContentManager LockedContentManager { get; private set; }

    public RedeemableEggModel RedeemableEggModel { get; private set; }

    public CurrencyModel CurrencyModelRox { get; private set; }
    public CurrencyModel CurrencyModelSpoons { get; private set; }

    public MonstarModel MonstarModel { get; private set; }

    public MoshiMailModel MoshiMailModel { get; private set; }

    public AssetBundleManager AssetBundleManager { get; private set; }

    public HiddenEggsModel HiddenEggsModel { get; private set; }

    public Dictionary<string, string> ExternalImagesName { get; private set; }

    public GoogenheimModel GoogenheimModel;

    public List<string> RedeemedShapeCodes;
    public List<string> RedeemedCardCodes;

    public bool introPlayed;

    public GameModel()
    {
        Debug.Log("** [GameModel] **");
        ParseCloudImagesJsonConfigFile(AssetBundleLibrary.Instance.GetConfigText("cloud"));
        ItemLibrary = new ItemLibrary();
        // TreasureChestLibrary takes the ItemLibrary built on the line above, so these two lines
        // cannot swap.
        TreasureChestLibrary = new TreasureChestLibrary(ItemLibrary);
        MoshlingLibrary = new MoshlingLibrary();
        MoshlingLibrary.Init(PersistanceSystem.GetValueFor(PersistanceKey.MOSHLING_DATA_2));
        MonstarModel = new MonstarModel(int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.MONSTARS)));

        // Saved codes are one comma-joined string; RemoveEmptyEntries drops blanks, so an empty
        // string gives an empty list and "a,,b" gives [a, b].
        RedeemedShapeCodes = new List<string>(PersistanceSystem.GetValueFor(PersistanceKey.REDEEMED_CODES).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        RedeemedCardCodes = new List<string>(PersistanceSystem.GetValueFor(PersistanceKey.REDEEMED_CARD_CODES).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

        HappinessModel = new MoshlingHappinessModel(PersistanceSystem.GetValueFor(PersistanceKey.MOSHLING_HAPPINESS));
        EggInventory = new EggInventory(MoshlingLibrary, PersistanceSystem.GetValueFor(PersistanceKey.EGG_INVENTORY), PersistanceSystem.GetValueFor(PersistanceKey.SUPER_MOSHLING_EGGS));

        LockedContentManager = new LockedContentManager(PersistanceSystem.GetValueFor(PersistanceKey.UNLOCKED_CONTENT));

        // Both models receive this before the currency models, InventoryModel, TreehouseModel and
        // GoogenheimModel are assigned further down.
        RedeemableEggModel = new RedeemableEggModel(this);
        HiddenEggsModel = new HiddenEggsModel(this);

        // Currency
        CurrencyModelRox = new CurrencyModel(PersistanceKey.CURRENCY);
        CurrencyModelSpoons = new CurrencyModel(PersistanceKey.CURRENCY_SPOONS);

        MoshiMailModel = new MoshiMailModel();

        AssetBundleManager = AssetBundleManager.Instance;

        MoshlingModel adoptedMoshling = MoshlingLibrary.GetAdoptedMoshling();

        // With no adopted moshling, adoptable ones are generated; otherwise the adopted one
        // becomes the favourite, which the id and asset-bundle steps below read.
        if (adoptedMoshling == null)
            MoshlingLibrary.MoshlingGenerator.GenerateAdoptableMoshlings();
        else
            MoshlingLibrary.InitFavouriteMoshling(adoptedMoshling);

        // Fallback id passed to TreehouseModel when no favourite moshling is set.
        int adoptedMoshlingId = 10000;
        if (MoshlingLibrary.favouriteMoshling != null)
            adoptedMoshlingId = MoshlingLibrary.favouriteMoshling.moshlingInfo.moshlingID;

        // Asks MoshlingLibrary for the adopted moshling again rather than reusing adoptedMoshling;
        // the treehouse moshlings string is read here and again for TreehouseModel.
        InventoryModel = new InventoryModel(PersistanceSystem.GetValueFor(PersistanceKey.ITEM_INVENTORY), MoshlingLibrary, ItemLibrary, MoshlingLibrary.GetAdoptedMoshling(), PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLINGS));
        MoshlingLibrary.AddInventoryModel(InventoryModel);

        TreehouseModel = new TreehouseModel(PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MODEL), PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLINGS), adoptedMoshlingId, InventoryModel, MoshlingLibrary);        
        MoshlingLibrary.AddTreehouseModel(TreehouseModel);

        GoogenheimModel = new GoogenheimModel(this);

        if (MoshlingLibrary.favouriteMoshling != null)
            AssetBundleLibrary.Instance.AddMoshlingToProtectedBundle(MoshlingLibrary.favouriteMoshling.moshlingInfo.filename);

        // The level is raised only when the saved monstar count is zero and more than one moshling
        // was obtained; for example, 0 monstars and 3 moshlings upgrades using 3.
        if (MonstarModel.monstars == 0 && MoshlingLibrary.GetMoshlingsObtainedAmount() > 1)
        {
            MonstarModel.UpgradeMonstarLevelDependingOnMoshlingAmount(MoshlingLibrary.GetMoshlingsObtainedAmount());
        }
    }

    /// <summary>
    /// Expects an "external-images" array whose elements are objects; only each element's first key
    /// and its string value are kept.
    /// </summary>
    private void ParseCloudImagesJsonConfigFile(string jsonCloudConfig)
    {
        ExternalImagesName = new Dictionary<string, string>();
        JSONNode jsonCloudConfigFile;

        jsonCloudConfigFile = JSON.Parse(jsonCloudConfig);

        // If parsing yields null, the dictionary stays empty instead of an exception being thrown.
        if (jsonCloudConfigFile != null)
        {
            JSONArray externalImageArray = jsonCloudConfigFile["external-images"].AsArray;

            for (int i = 0; i < externalImageArray.Count; i++)
            {
                string keyName = externalImageArray[i].Keys.ToList()[0];
                string value = (string)externalImageArray[i][(keyName)];
                // Dictionary.Add throws ArgumentException if two elements share the same first
                // key.
                ExternalImagesName.Add(keyName, value);
            }
        }
    }

    /// <summary>
    /// ONE_USE_CARD codes go to the card list and every other type goes to the shape list. The
    /// whole list is rewritten under its key, joined with commas, and a repeated code is appended
    /// again.
    /// </summary>
    public void AddRedeemedCode(string code, CodeEntryType codeType)
    {
        if (codeType == CodeEntryType.ONE_USE_CARD)
        {
            RedeemedCardCodes.Add(code);
            PersistanceSystem.PersistData(PersistanceKey.REDEEMED_CARD_CODES, RedeemedCardCodes.ToArray(), ",");
        }
        else
        {
            RedeemedShapeCodes.Add(code);
            PersistanceSystem.PersistData(PersistanceKey.REDEEMED_CODES, RedeemedShapeCodes.ToArray(), ",");
        }
    }

    /// <summary>
    /// Returns the custom moshlings whose code appears in RedeemedShapeCodes, in the order
    /// GetCustomMoshlings gives; card codes are not consulted.
    /// </summary>
    public List<MoshlingModel> CalculateFriends()
    {
        List<MoshlingModel> availableFriends = new List<MoshlingModel>();

        List<MoshlingModel> customMoshlingModels = MoshlingLibrary.GetCustomMoshlings();

        for (int i = 0; i < customMoshlingModels.Count; i++)
        {
            if (RedeemedShapeCodes.Contains(customMoshlingModels[i].moshlingInfo.code))
            {
                availableFriends.Add(customMoshlingModels[i]);
            }
        }

        return availableFriends;
    }
}//end GameModel
