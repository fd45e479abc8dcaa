/*
 * Shows the favourite moshling's thumbnail on the hall preview and makes it visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class HallPreview : MonoBehaviour {
  [SerializeField] private Image _favMoshlingThumb;

  public void Setup(MoshlingModel favouriteMoshling) { 
    _favMoshlingThumb.sprite = MoshlingLoader.GetThumbnail(favouriteMoshling.moshlingInfo.filename);
    _favMoshlingThumb.gameObject.SetActive(true);
  }
}
