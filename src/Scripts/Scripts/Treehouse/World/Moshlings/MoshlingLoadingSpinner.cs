/*
 * Shows the moshling's thumbnail in the spinner image while its full view loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoshlingLoadingSpinner : MonoBehaviour
{
    [SerializeField] private Image _loadingImage;

    public void Setup(MoshlingAsynchLoader loader, MoshlingInfo moshlingInfo)
    {
        MoshlingLoader.LoadThumbnail(moshlingInfo, _loadingImage);
    }
}
