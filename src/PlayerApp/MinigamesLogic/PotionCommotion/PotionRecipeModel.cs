/*
 * One recipe: a potion item and the food items that make it, built from a JSON node by resolving
 * the "potionID" and "ingredientIDs" values through the inventory model. isDicovered is the only
 * mutable state; PotionRecipesController sets it from saved progress and new discoveries.
 */
using SimpleJSON;
using System.Text;

public class PotionRecipeModel
{
    public readonly ItemModel potion;
    public readonly ItemModel[] ingredients;
    public bool isDicovered;

    public PotionRecipeModel(ItemModel potion, ItemModel[] ingredients)
    {
        this.potion = potion;
        this.ingredients = ingredients;
        isDicovered = false;
    }

    /// <summary>
    /// Matching ignores order and checks only the first two ingredients: with ingredients 4 and 9,
    /// both (4, 9) and (9, 4) match. A recipe with fewer than two ingredients throws here.
    /// </summary>
    public bool ContainsIngredients(int foodId1, int foodId2)
    {
        if (ingredients[0].itemID == foodId1 && ingredients[1].itemID == foodId2) return true;
        if (ingredients[1].itemID == foodId1 && ingredients[0].itemID == foodId2) return true;
        return false;
    }

    public static PotionRecipeModel Deserialise(JSONNode recipeNode, InventoryModel itemInventory)
    {
        ItemModel potion = itemInventory.GetItemModel(ItemType.POTION, recipeNode["potionID"].AsInt);
        ItemModel[] ingredients = ParseIngredients(recipeNode["ingredientIDs"].AsArray, itemInventory);

        return new PotionRecipeModel(potion, ingredients);
    }

    private static ItemModel[] ParseIngredients(JSONArray itemIDs, InventoryModel itemInventory)
    {
        // The array length follows the JSON list, so any count is accepted here.
        ItemModel[] ingredients = new ItemModel[itemIDs.Count];
        for (int i = 0; i < itemIDs.Count; i++)
        {
            ingredients[i] = itemInventory.GetItemModel(ItemType.FOOD, itemIDs[i].AsInt);
        }
        return ingredients;
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < ingredients.Length; i++)
        {
            builder.Append(ingredients[i].name);
            builder.Append(", ");
        }
        //Remove the last 2 appended characters if string has valid contents
        if (builder.Length > 0)
        {
            // This drops the trailing ", ", e.g. "Salt, Honey, " becomes "Salt, Honey"; with no
            // ingredients the builder is empty and nothing is removed.
            builder.Remove(builder.Length - 2, 2);
        }

        return string.Format("Recipe : {0}.  Ingredients : {1}.", potion.name, builder.ToString());
    }
}
