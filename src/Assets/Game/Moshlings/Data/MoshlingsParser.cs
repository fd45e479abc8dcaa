/*
 * Reads the "moshlings" JSON config and turns it into moshling models, named sets, hatch buckets
 * and chance tables. Parse is the only entry point and its order matters:
 * ParseImplementedMoshlings first sorts every listed id into the egg, external or unhatchable list
 * and records its source, and ParseMoshlingModels later depends on that to skip unlisted ranks and
 * look up each model's source. Sets with no listed moshlings are dropped, and each set except
 * "Friendlies" adds its egg and external ids to a bucket keyed by set rarity. Nothing is cleared,
 * so a second Parse on the same instance hits duplicate keys in Dictionary.Add and throws.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class MoshlingsParser
{
	public readonly Dictionary<string, MoshlingSet> moshlingSets = new Dictionary<string, MoshlingSet>();
	public List<int> externalSourceMoshlings = new List<int>();
    /// <summary>
    /// Floats in the same order as the JSON "set-rarity-chances" array.
    /// </summary>
    public readonly List<float> setRarityChances  = new List<float>();
 	public float rareMoshlingChance { get; private set; }
    public int totalUniqueMoshlingHatchable { get; private set; }

    /// <summary>
    /// Keyed by set rarity, each value holds one id list per set; for example a rarity-2 set with
    /// egg id 5 and super id 7 adds [5] to hatchBuckets[2].
    /// </summary>
    public Dictionary<int, List<List<int>>> hatchBuckets   = new Dictionary<int, List<List<int>>>();
    private readonly List<int> implementedMoshlings = new List<int>();
    private readonly List<int> hatchableMoshlings   = new List<int>();
    private readonly List<int> unhatchableMoshlings = new List<int>();
    private Dictionary<int, MoshlingSource> moshlingSources = new Dictionary<int, MoshlingSource>();
    /// <summary>
    /// Maps a moshling count from "moshling-amount" to the chance at the same index in "chances".
    /// </summary>
    public readonly Dictionary<int, float> duplicateChances = new Dictionary<int, float>();

    public Dictionary<int, MoshlingModel> Parse()
    {
        var moshlingsJSON = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("moshlings"));
        ParseImplementedMoshlings(moshlingsJSON);
        ParseSetRarityChances(moshlingsJSON);
        ParseDuplicateChances(moshlingsJSON);
        ParseMoshlingRarityChances(moshlingsJSON);

        // Counts only egg ids plus TV and book ids; "other-codes" and "super-moshlings" ids are
        // left out.
        totalUniqueMoshlingHatchable = hatchableMoshlings.Count + externalSourceMoshlings.Count;
        Debug.Log("[MoshlingsParser] totalUniqueMoshlingHatchable : " + totalUniqueMoshlingHatchable);
        
        return ParseMoshlingModels(moshlingsJSON);
    }

    private void ParseImplementedMoshlings(JSONNode moshlingsJSON)
    {
        var eggsArray    = moshlingsJSON["eggs"].AsArray;
        var tvArray      = moshlingsJSON["tv-codes"].AsArray;
        var bookArray    = moshlingsJSON["book-codes"].AsArray;
        var otherArray   = moshlingsJSON["other-codes"].AsArray;
        var superMosArray = moshlingsJSON["super-moshlings"].AsArray;

        // An id listed twice, in one array or across arrays, throws on the moshlingSources.Add
        // inside SetMoshlingAsImplemented.
        for (int i = 0; i < eggsArray.Count; i++)
        {
            SetMoshlingAsImplemented(eggsArray[i].AsInt, hatchableMoshlings, MoshlingSource.EGG);
        }
        for (int i = 0; i < tvArray.Count; i++)
        {
            SetMoshlingAsImplemented(tvArray[i].AsInt, externalSourceMoshlings, MoshlingSource.TV);
        }
        for (int i = 0; i < bookArray.Count; i++)
        {
            SetMoshlingAsImplemented(bookArray[i].AsInt, externalSourceMoshlings, MoshlingSource.BOOK);
        }
        for (int i = 0; i < otherArray.Count; i++)
        {
            SetMoshlingAsImplemented(otherArray[i].AsInt, unhatchableMoshlings, MoshlingSource.UNKNOWN);
        }
        for (int i = 0; i < superMosArray.Count; i++)
        {
            SetMoshlingAsImplemented(superMosArray[i].AsInt, unhatchableMoshlings, MoshlingSource.UNKNOWN);
        }
    }

    private void ParseMoshlingRarityChances(JSONNode moshlingsJSON)
    {
        rareMoshlingChance = moshlingsJSON["rare-moshling-chance"].AsFloat;
    }

    private void ParseDuplicateChances(JSONNode moshlingsJSON)
    {
        var duplicateChanceData = moshlingsJSON["duplicate-chances"];

        var counts = duplicateChanceData["moshling-amount"].AsArray;
        var chances = duplicateChanceData["chances"].AsArray;

        // The two arrays are read as parallel lists by index, and a repeated count throws on Add.
        for(int c = 0; c < counts.Count; c++)
        {
            duplicateChances.Add(counts[c].AsInt, chances[c].AsFloat);
        }
    }

    private void ParseSetRarityChances(JSONNode moshlingsJSON)
    {
        var chancesArray = moshlingsJSON["set-rarity-chances"].AsArray;
        for (int i = 0; i < chancesArray.Count; i++)
        {
            setRarityChances.Add(chancesArray[i].AsFloat);
        }
    }

    private void SetMoshlingAsImplemented(int moshlingId, List<int> rarityList, MoshlingSource source)
    {
        rarityList.Add(moshlingId);
        implementedMoshlings.Add(moshlingId);
        moshlingSources.Add(moshlingId, source);
    }

    private Dictionary<int, MoshlingModel> ParseMoshlingModels(JSONNode moshlingsJSON)
    {
        var moshlingModels = new Dictionary<int, MoshlingModel>();

        var setsArray = moshlingsJSON["moshlingSets"].AsArray;
        for (int s = 0; s < setsArray.Count; s++)
        {
            var moshlingSetJSON  = setsArray[s];
            var setName          = moshlingSetJSON["name"].Value;
            var moshlingsJSONArr = moshlingSetJSON["moshlings"].AsArray;

            var moshlingsInSet     = new List<MoshlingModel>();
            for (int m = 0; m < moshlingsJSONArr.Count; m++)
            {
                // The rank field serves as the moshling id and as the key of the returned
                // dictionary.
                var rank = moshlingsJSONArr[m]["rank"].AsInt;
                // Ranks that none of the source arrays listed are skipped, so ParseMoshling's
                // source lookup always finds a key.
                if (!implementedMoshlings.Contains(rank)) continue;

                var moshling = ParseMoshling(rank, moshlingsJSONArr[m], setName);
                moshlingModels.Add(rank, moshling);
                moshlingsInSet.Add(moshling);
            }

            // A set left with no moshlings gets no MoshlingSet and no bucket entry.
            if (moshlingsInSet.Count <= 0) continue;

            var moshlingSet = ParseSetData(setName, moshlingSetJSON, moshlingsInSet);
            moshlingSets.Add(setName, moshlingSet);
            
            if(moshlingSet.name != "Friendlies")
            {
                AddSetMoshlingsToHatchBucket(moshlingSet);
            }
        }

        return moshlingModels;
    }

	private MoshlingModel ParseMoshling(int moshlingID, JSONNode moshlingNode, string setName)
	{
        var name       = moshlingNode["name"].Value;
        var floating   = moshlingNode["floating"].AsBool;
        var rarity     = moshlingNode["rarity"].AsInt;
        var superMosli = moshlingNode["superMoshling"].AsBool;
        // The stripped, lowercased name builds the localization keys; for example "Ice-Cream
        // Bob's" becomes "icecreambobs", giving "moshling_icecreambobs_likes".
        var filename   = MoshlingLoader.FormatFileName(name);
        var food       = LocalizationManager.GetText(string.Format("moshling_{0}_likes", filename));
        var hates      = LocalizationManager.GetText(string.Format("moshling_{0}_dislikes", filename));
        var species    = LocalizationManager.GetText(string.Format("moshling_{0}_species", filename));

        var model =  new MoshlingModel(new MoshlingInfo(moshlingID, name, floating, rarity, superMosli, setName, species, food, hates));
        model.moshlingInfo.SetSource(moshlingSources[moshlingID]);
        
        return model;
    }

    private MoshlingSet ParseSetData(string setName, JSONNode moshlingSetNode, List<MoshlingModel> moshlingsInSet)
    {
        var rarity   = moshlingSetNode["rarity"].AsInt;
        var colorArr = moshlingSetNode["color"].AsArray;
        var textArr  = moshlingSetNode["text"].AsArray;
        // Components are stored as 0 to 255 and scaled into Unity's 0 to 1 range; for example
        // [255, 128, 0] gives (1, about 0.502, 0), and alpha keeps its default of 1.
        var color    = new Color(colorArr[0].AsFloat / 255f, colorArr[1].AsFloat / 255f, colorArr[2].AsFloat / 255f);
        var textCol  = new Color(textArr[0].AsFloat / 255f,  textArr[1].AsFloat / 255f,  textArr[2].AsFloat / 255f);
       
        return new MoshlingSet(setName, rarity, moshlingsInSet.ToArray(), color, textCol);
    }


    private void AddSetMoshlingsToHatchBucket(MoshlingSet moshlingSet)
    {
        var rarity = moshlingSet.rarity;
        if (!hatchBuckets.ContainsKey(rarity))
        {
            // The rarity key is created even when the set adds no ids below, so a bucket can exist
            // with an empty outer list.
            hatchBuckets.Add(rarity, new List<List<int>>());
        }
        

        var setIDs = new List<int>();
        for (var k = 0; k < moshlingSet.moshlings.Length; k++)
        {
            var moshling = moshlingSet.moshlings[k].moshlingInfo;

            // Only egg and external-source ids count as hatchable here, so "other-codes" and super
            // moshlings never enter a bucket.
            if (!hatchableMoshlings.Contains(moshling.moshlingID) && !externalSourceMoshlings.Contains(moshling.moshlingID)) continue;

            setIDs.Add(moshling.moshlingID);
        }
        if (setIDs.Count > 0)
        {
            hatchBuckets[rarity].Add(setIDs);
        }
    }
}
