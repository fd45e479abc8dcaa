/*
 * Holds one recipe level: the result item, its song, the star threshold that unlocks it, its
 * difficulty, its ingredient items and the best star count so far. Deserialise builds it from a
 * JSON node by resolving item IDs through the inventory, and it takes the saved stars from a map
 * keyed by recipe item ID. After a play, SetStarRating keeps only an improvement and tells the
 * caller whether to persist it.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.Text;

public class RecipeModel
{
    public readonly ItemModel recipe;
    public readonly string songFile;
    public readonly int starsRequiredForLevel;
    public readonly int difficulty;
    public readonly ItemModel[] ingredients;
    public bool isSeasonalRecipe { get; private set; }
    public int starsObtained { get; private set; }
    
    public RecipeModel(ItemModel recipe, string songFile, int starsRequiredForLevel, int difficulty, ItemModel[] ingredients, int starsObtained)
    {
        this.recipe = recipe;
        this.songFile = songFile;
        this.starsRequiredForLevel = starsRequiredForLevel;
        this.difficulty = difficulty;
        this.ingredients = ingredients;
        this.starsObtained = starsObtained;
    }
    

    /// <summary>
    /// Keeps the best score: with 2 stored, passing 1 returns false and changes nothing, while
    /// passing 3 stores 3 and returns true.
    /// </summary>
    public bool SetStarRating(int starsObtained)
    {
        var hasNewStarRating = false;

        if (starsObtained > this.starsObtained)
        {
            this.starsObtained = starsObtained;
            hasNewStarRating = true;
        }

        return hasNewStarRating;
    }

    public static RecipeModel Deserialise(JSONNode recipeNode, InventoryModel itemInventory, Dictionary<int, int> persistedStars)
    {
        // recipeID, song, starsRequired, difficulty and ingredientIDs are the JSON keys read here,
        // and every ID resolves as a FOOD item.
        ItemModel recipeItem = itemInventory.GetItemModel(ItemType.FOOD, recipeNode["recipeID"].AsInt);
        string songFile = recipeNode["song"].Value;
        int startsRequiredForLevel = recipeNode["starsRequired"].AsInt;
        int difficulty = recipeNode["difficulty"].AsInt;
        ItemModel[] ingredients = ParseIngredients(recipeNode["ingredientIDs"].AsArray, itemInventory);

        // A recipe with no saved entry starts at 0 stars.
        int starsObtained = persistedStars.ContainsKey(recipeItem.itemID) ? persistedStars[recipeItem.itemID] : 0;

        return new RecipeModel(recipeItem, songFile, startsRequiredForLevel, difficulty, ingredients, starsObtained);
    }

    public void SetSeasonalRecipe()
    {
        isSeasonalRecipe = true;
    }

    /// <summary>
    /// Keeps JSON order and duplicates, so a repeated ID means the recipe needs more than one of
    /// that ingredient.
    /// </summary>
    private static ItemModel[] ParseIngredients(JSONArray itemIDs, InventoryModel itemInventory)
    {
        ItemModel[] items = new ItemModel[itemIDs.Count];
        for (int i = 0; i < itemIDs.Count; i++)
        {
            items[i] = itemInventory.GetItemModel(ItemType.FOOD, itemIDs[i].AsInt);
        }

        return items;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();        
        for (int i = 0; i < ingredients.Length; i++)
        {
            sb.Append(ingredients[i].name);
            sb.Append(", ");
        }

        // Trims the trailing ", ": ingredients A and B give "A, B". With no ingredients the
        // builder is empty and the trim is skipped.
        if (sb.Length > 0)
        {
            sb.Remove(sb.Length - 2, 2);
        }

        return string.Format("Recipe : {0}.  Ingredients : {1}. Stars Required :{2}.  Difficulty : {3}. Song : {4}. StarsObtained : {5}",
            recipe.name, sb, starsRequiredForLevel, difficulty, songFile, starsObtained);
    }
}
