/*
 * Sets the map's home overlay to match the home colour saved in persistence.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapHomeButton : MonoBehaviour
{
    [SerializeField]
    Image _homeOverlay;
    [SerializeField]
    string[] _homeSprites;
    
    public void LoadHomeColourSprite()
    {
        // int.Parse throws if the stored value is missing or not a number; id 2 leaves the
        // overlay's current sprite, and any other id indexes _homeSprites, so id 1 loads
        // _homeSprites[1].
        var selectedHomeColourID = int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.EQUIPPED_HOME_COLOUR));
        Debug.Log("[MapHomeButton] selectedHomeColourID : " + selectedHomeColourID);
        if (selectedHomeColourID != 2)
        {
            _homeOverlay.sprite = Singleton<AssetBundleLibrary>.Instance.LoadSprite(AssetBundleType.SCENES, "shared_map_clickables", _homeSprites[selectedHomeColourID]); 
        }
    }   
}
