/*
 * Keeps the tree's placed decorations in one persisted string under the TWISTMAS_TREE key, as
 * "index,furnitureId" pairs joined by ':'. SaveItemAdded reads the stored pairs through
 * DecorationsAsDictionary, adds one pair and writes them all back through Save.
 */
using System.Collections.Generic;

public static class TwistmasTreePersistance
{
	/// <summary>
	/// Save the furniture Item added.
	/// </summary>
	/// <param name="furnitureId"> Id of the item added</param>
	public static void SaveItemAdded(int index, int furnitureId)
	{
		var targetsDictionary = DecorationsAsDictionary();
		// Dictionary.Add throws if this index is already stored, so each tree index can hold only
		// one saved decoration.
		targetsDictionary.Add(index.ToString(), furnitureId.ToString());
		Save(targetsDictionary);
	}

	public static Dictionary<string, string> DecorationsAsDictionary()
	{
		var dataArray = PersistanceSystem.GetValueFor(PersistanceKey.TWISTMAS_TREE).Split(':');
		var targetsDictionary = new Dictionary<string, string>();

		for (var i = 0; i < dataArray.Length; i++)
		{
			var targetData = dataArray[i].Split(',');

			// Pieces without a comma are skipped: an empty stored value splits into one empty
			// piece, so the result is an empty dictionary.
			if (targetData.Length > 1)
			{
				targetsDictionary.Add(targetData[0], targetData[1]);
			}
		}
		return targetsDictionary;
	}

	#region internals

	public static void Save(Dictionary<string, string> targetsDict)
	{
		var targetsStringBuilder = new System.Text.StringBuilder();

		if (targetsDict.Count > 0)
		{
			foreach (string key in targetsDict.Keys)
			{
				// For {"2":"15","4":"8"} this builds "2,15:4,8:", and the trailing ':' is removed
				// next to give "2,15:4,8".
				targetsStringBuilder.Append(key + "," + targetsDict[key] + ":");
			}
			// Remove extra : at end of string
			targetsStringBuilder.Remove(targetsStringBuilder.Length - 1, 1);
			PersistanceSystem.PersistData(PersistanceKey.TWISTMAS_TREE, targetsStringBuilder.ToString());
		}
		else
		{
			PersistanceSystem.PersistData(PersistanceKey.TWISTMAS_TREE, "");
		}
		UnityEngine.Debug.Log("[TwistmasTreePersistance] Save : " + targetsStringBuilder);
	}
	#endregion
}
