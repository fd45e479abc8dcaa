using UnityEngine;

/// <summary>
/// Puts a moshling egg, of a random colour, in the scene (the eggs hidden around the map and the areas).
/// </summary>
public class EggLoader
{
    public GameObject LoadEggInstance(Transform parent)
    {
        GameObject eggPrefab = Singleton<AssetBundleLibrary>.Instance.LoadEgg(EggInventory.MOSHLING_EGG_SPRITE_PATH);
        GameObject eggInstance = Object.Instantiate(eggPrefab, parent, false);
        eggInstance.transform.localPosition = Vector3.zero;
        eggInstance.GetComponent<EggView>().SetColor(Random.Range(0, EggInventory.EGG_COLOURS));
        return eggInstance;
    }
}
