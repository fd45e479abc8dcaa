using UnityEngine;

/// <summary>
/// The loading hints of each scene: the loading screen shows one for the scene being loaded.
/// </summary>
[CreateAssetMenu(fileName = "LoadingHintsModel", menuName = "LoadingHintsModel", order = 1)]
public class LoadingHintsModel : ScriptableObject
{
    public LoadingHintModel[] loadingHintModelArray = new LoadingHintModel[0];
}
