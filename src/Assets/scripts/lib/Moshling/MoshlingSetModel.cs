/*
 * Groups moshling models into a named, coloured set and reports completion either ignoring super
 * members or including them. The library counts these flags to find completed sets.
 */
using UnityEngine;

public class MoshlingSet
{
	public readonly string name;
	public readonly int rarity;
	public readonly MoshlingModel[] moshlings;
	public readonly Color colour;
	public readonly Color textColour;

	/// <summary>
	/// Super members are skipped, so a set whose only missing member is super counts as complete.
	/// An empty set returns true.
	/// </summary>
	public bool completedNoSuper
	{
		get
		{
			for( int i = 0; i < moshlings.Length; i++ )
			{
				if( !moshlings[i].Obtained && !moshlings[i].moshlingInfo.isSuperMoshling )
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Requires every member, super ones included, to be obtained.
	/// </summary>
	public bool completedWithSuper
	{
		get
		{
			for( int i = 0; i < moshlings.Length; i++ )
			{
				if( !moshlings[i].Obtained )
				{
					return false;
				}
			}
			return true;
		}
	}

	public MoshlingSet(
		string setName,
		int setRarity,
		MoshlingModel[] moshlingsInSet,
		Color setColour,
		Color setTextColour)
	{
		this.name = setName;
		this.rarity = setRarity;
		this.moshlings = moshlingsInSet;
		this.colour = setColour;
		this.textColour = setTextColour;
	}
}
