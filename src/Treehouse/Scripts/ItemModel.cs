/*
 * Holds an item keyed by type and numeric id, with a mutable new-item flag. It builds the resource
 * path for its sprite and a compact serialized key. It also produces localized type and display
 * names through LocalizationManager keys whose format depends on the type. Equality and hashing
 * use only id and type, so models with the same id and type but different names or sprites count
 * as equal in sets and dictionaries.
 */
using System;

public class ItemModel : IEquatable<ItemModel>
{   
    public readonly int itemID;
    public readonly ItemType type;
    public readonly int happinessValue;

    public readonly string sprite;

    public readonly string name;

    public readonly bool fullWindow;
    public readonly bool limited;
    public readonly bool activeSeasonalItem;
    public readonly ItemRarety rarety;
    public readonly int monstarUnlockLevel;


    public bool isNewItem;

    public ItemModel(ItemType type, int itemID, string sprite, string name, bool fullWindow, bool limited, ItemRarety rarety, int happinessValue, bool activeSeasonalItem, int monstarUnlockLevel = 0)
    {
        this.itemID = itemID;
        this.type = type;
        this.sprite = sprite;
        this.name = name;
        this.fullWindow = fullWindow;
        this.limited = limited;
        this.rarety = rarety;
        this.happinessValue = happinessValue;
        this.activeSeasonalItem = activeSeasonalItem;
        // Every newly constructed model starts marked as new.
        this.isNewItem = true;
        this.monstarUnlockLevel = monstarUnlockLevel;
    }

    public virtual string GetSpriteFilePath ()
    {
        // For example, type FURNITURE with sprite "chair" gives "Treehouse/furniture/chair".
        return string.Format("Treehouse/{0}/{1}", type.ToString().ToLower(), sprite);
    }

    public string Serialize()
    {
        // Format slot 1 is the type's enum number, slot 0 the separator and slot 2 the id, so enum
        // value 3 with id 12 gives "3§12".
        return string.Format("{1}{0}{2}", "§", (int)type, itemID);
    }

    public virtual string GetDisplayType ()
    {
        return LocalizationManager.GetText(string.Format("item_type_{0}",type.ToString().ToLower()));
    }

    /// <summary>
    /// Types not handled in the switch return an empty string.
    /// </summary>
    public virtual string GetDisplayName()
    {
        string localizationIndex;
        string displayName = "";
        switch (type)
        {
            case ItemType.DECORATION_WALL:
            case ItemType.DECORATION_FLOOR:
            case ItemType.DECORATION_DOOR:
            case ItemType.DECORATION_WINDOW:
                // The key combines the sprite and the localized type name, lowercased, so sprite
                // "blue" with a localized type "Wall" gives "room_blue_wall".
                string displayType = LocalizationManager.GetText(type.ToString().ToUpper());
                localizationIndex = string.Format("room_{0}_{1}", sprite, displayType).ToLower();
                displayName = LocalizationManager.GetText(localizationIndex);
                break;
            case ItemType.FURNITURE:
                // This one furniture item uses a fixed key instead of one built from its sprite.
                if (name == "Golden Statue")
                {
                    localizationIndex = "room_furniture_golden_statue";
                }
                else
                {
                    localizationIndex = string.Format("room_{0}", sprite);
                }
                displayName = LocalizationManager.GetText(localizationIndex);
                break;
            case ItemType.FOOD:
                // D2 pads the id to two digits, so id 7 gives "room_food_07".
                localizationIndex = string.Format("room_food_{0}", itemID.ToString("D2"));
                displayName = LocalizationManager.GetText(localizationIndex);
                break;
            case ItemType.MOSHLING:
                displayName = name.ToUpper();
                break;
            case ItemType.HOME_UPGRADE_COLOUR:
                localizationIndex = string.Format("home_colour_{0}", name.ToLower());
                displayName = LocalizationManager.GetText(localizationIndex);
                break;
            case ItemType.POTION:
                localizationIndex = string.Format("room_potion_{0}", itemID.ToString("D2"));
                displayName = LocalizationManager.GetText(localizationIndex);
                break;
        }
        return displayName;
    }

    public bool Equals(ItemModel other)
    {

        if (other == null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return this.itemID == other.itemID && this.type == other.type;
    }

    public override int GetHashCode()
    {       
        // Combines the id and type hashes with XOR, which stays consistent with Equals because
        // both use the same two fields.
        int hashProductID = this.itemID.GetHashCode();       
        int hashProductPrice = this.type.GetHashCode();
                return hashProductID ^ hashProductPrice;
    }
}
