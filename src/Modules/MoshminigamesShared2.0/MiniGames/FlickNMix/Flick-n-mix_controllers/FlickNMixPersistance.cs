/*
 * Saves and restores stars per recipe as one string of id:stars pairs, e.g. two recipes give
 * "12:3,15:0".
 */
using System.Collections.Generic;
using System.Text;

public class FlickNMixPersistance {

	private List<RecipeModel> _allRecipes;

	public FlickNMixPersistance(List<RecipeModel> allRecipes) {
		_allRecipes = allRecipes;
	}


	public void PersistStars() {
		StringBuilder buffer = new StringBuilder();
		for(int i=0; i<_allRecipes.Count; i++) {
			buffer.Append(string.Format("{0}:{1},", _allRecipes[i].recipe.itemID, _allRecipes[i].starsObtained));
		}
		if(buffer.Length > 0) {
			// Drops the trailing comma; an empty list saves an empty string.
			buffer.Remove(buffer.Length-1, 1);
		}

		PersistanceSystem.PersistData(PersistanceKey.FLICKNMIX_PROGRESS, buffer.ToString());
	}

	public Dictionary<int, int> LoadPersistedStars() {
		Dictionary<int, int> persistedStars = new Dictionary<int, int>();
		string data = PersistanceSystem.GetValueFor(PersistanceKey.FLICKNMIX_PROGRESS);

		// Empty data yields an empty dictionary; a malformed pair makes int.Parse throw and a
		// repeated id makes Add throw.
		if(!string.IsNullOrEmpty(data)) {
			string[] idToStarKeyPairs = data.Split(',');
			string[] keyPair;
			foreach(string pair in idToStarKeyPairs) {
				keyPair = pair.Split(':');
				persistedStars.Add(int.Parse(keyPair[0]), int.Parse(keyPair[1]));
			}
		}

		return persistedStars;
	}
}
