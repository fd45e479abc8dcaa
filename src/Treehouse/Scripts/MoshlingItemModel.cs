/*
 * Wraps a moshling model as an inventory item, taking its id, file name and name from the moshling
 * info, and marks it limited. Its sprite path is the bare file name rather than the type-folder
 * path the base class builds. Equality keeps the base id-and-type rule.
 */
using System;

public class MoshlingItemModel : ItemModel, IEquatable<MoshlingItemModel>
{
    public readonly MoshlingModel moshlingModel;


    public MoshlingItemModel (MoshlingModel moshlingModel) 
        : base (ItemType.MOSHLING, moshlingModel.moshlingInfo.moshlingID, moshlingModel.moshlingInfo.filename, moshlingModel.moshlingInfo.moshlingName, false, true, ItemRarety.COMMON, 0, false)
    {
        this.moshlingModel = moshlingModel;
    }


    public override string GetSpriteFilePath ()
    {
        return moshlingModel.moshlingInfo.filename;
    }


    /// <summary>
    /// Uses the same rule as ItemModel.Equals, exposed through the typed IEquatable interface.
    /// </summary>
    public bool Equals(MoshlingItemModel other)
    {
        
        if (other == null)
            return false;
        
        if (ReferenceEquals(this, other))
            return true;
        
        return this.itemID == other.itemID && this.type == other.type;

    }

    public override int GetHashCode()
    {      
        int hashProductID = this.itemID.GetHashCode();       
        int hashProductPrice = this.type.GetHashCode();
        return hashProductID ^ hashProductPrice;
    }
}
