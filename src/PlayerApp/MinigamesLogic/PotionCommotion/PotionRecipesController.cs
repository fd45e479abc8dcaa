/*
 * Holds every potion recipe and the list of discovered potion item IDs. Init must run first. It
 * parses the "potions-recipes" config, loads the comma-separated IDs from persistence, and then
 * marks matching recipes as discovered. Discovery is keyed by potion item ID. AddDiscoveredPotion
 * updates the recipe flag, the ID list and the saved value together.
 */
using System.Collections.Generic;
using System.Text;

public class PotionRecipesController
{
    public List<PotionRecipeModel> AllRecipes { get { return _allRecipes; } }

    private GameModel _gameModel;
    private List<PotionRecipeModel> _allRecipes;
    /// <summary>
    /// These are potion item IDs in the order they were discovered, and that order is kept when
    /// saved.
    /// </summary>
    private List<int> _discoveredRecipeID = new List<int>();

    public void Init(GameModel gameModel)
    {
        _gameModel = gameModel;

        _allRecipes = new List<PotionRecipeModel>();
        ParseRecipes();
        LoadDiscoveredPotionsRecipes();
        UpdateDiscoveredRecipesInfo();
    }

    private void ParseRecipes()
    {
        SimpleJSON.JSONArray recipes = SimpleJSON.JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("potions-recipes"))["recipes"].AsArray;
        for (int i = 0; i < recipes.Count; i++)
        {
            _allRecipes.Add(PotionRecipeModel.Deserialise(recipes[i], _gameModel.InventoryModel));
        }
    }

    /// <summary>
    /// IDs are seperated by commas in one persistence value
    /// </summary>
    private void LoadDiscoveredPotionsRecipes()
    {
        // A saved value of "3,12" loads as [3, 12]; a null or empty value loads nothing. int.Parse
        // throws on any entry that is not a number.
        string discoveredRecipesID = PersistanceSystem.GetValueFor(PersistanceKey.POTION_COMMOSSION_PROGRESS);
        if (!string.IsNullOrEmpty(discoveredRecipesID))
        {
            string[] idStrings = discoveredRecipesID.Split(',');
            for (int i = 0; i < idStrings.Length; i++)
            {
                _discoveredRecipeID.Add(int.Parse(idStrings[i]));
            }
        }
    }

    private void UpdateDiscoveredRecipesInfo()
    {
        for (int i = 0; i < _allRecipes.Count; i++)
        {
            // Saved IDs that match no recipe stay in the list but mark nothing.
            if (_discoveredRecipeID.Contains(_allRecipes[i].potion.itemID))
            {
                _allRecipes[i].isDicovered = true;
            }
        }
    }

    public void SaveDiscoveredPotionsRecipes()
    {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < _discoveredRecipeID.Count; i++)
        {
            builder.Append(_discoveredRecipeID[i]);
            builder.Append(",");
        }

        //Remove the last comma if not empty
        builder.Length = System.Math.Max(builder.Length - 1, 0);

        PersistanceSystem.PersistData(PersistanceKey.POTION_COMMOSSION_PROGRESS, builder.ToString());
    }

    #region Debug methods
    public void DiscoverAllPotionRecipes()
    {
        // This clears the list, fills it with each recipe's potion ID, and saves it.
        _discoveredRecipeID.Clear();
        foreach (PotionRecipeModel recipe in _allRecipes)
        {
            _discoveredRecipeID.Add(recipe.potion.itemID);
        }

        SaveDiscoveredPotionsRecipes();
    }
    #endregion

    #region Public methods
    public PotionRecipeModel GetPotionRecipeResult(int foodId1, int foodId2)
    {
        // This returns the first recipe in config order whose two ingredients match in either
        // order, or null when none match, which the minigame treats as a failure.
        for (int i = 0; i < _allRecipes.Count; i++)
        {
            if (_allRecipes[i].ContainsIngredients(foodId1, foodId2))
            {
                return _allRecipes[i];
            }
        }

        return null;
    }

    public void AddDiscoveredPotion(PotionRecipeModel potionRecipe)
    {
        // A potion that is already known is ignored, so storage is written only on a new
        // discovery.
        if (!_discoveredRecipeID.Contains(potionRecipe.potion.itemID))
        {
            potionRecipe.isDicovered = true;
            _discoveredRecipeID.Add(potionRecipe.potion.itemID);

            SaveDiscoveredPotionsRecipes();
        }
    }

    public bool HasDiscoveredPotion(PotionRecipeModel potionRecipe)
    {
        bool result = false;
        if (_discoveredRecipeID.Contains(potionRecipe.potion.itemID))
        {
            result = true;
        }
        return result;
    }

    public int GetDiscoveredPotionAmount()
    {
        // This counts stored IDs, including loaded IDs that match no recipe.
        return _discoveredRecipeID.Count;
    }
    #endregion
}
