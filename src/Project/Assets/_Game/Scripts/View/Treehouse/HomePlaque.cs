/*
 * Shows the adopted moshling's name and draws its numeric code as a row of seed sprites.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HomePlaque : MonoBehaviour {
  [SerializeField] Sprite[] _seedSprites;
  [SerializeField] SpriteRenderer[] _codeImages; 
  [SerializeField] Text _name;
  public void SetName(string name) {
    _name.text = name;
  }

  public void SetCodeDetails(string code) {
    // Each character minus '0' becomes a sprite index, so "307" shows sprites 3, 0 and 7 in the
    // first three images and hides the rest.
    var codeNumbers = code.Select(o => o - '0').ToArray();
    for (int i = 0; i < _codeImages.Length; i++) {
      _codeImages[i].gameObject.SetActive(false);
    }
    for (int i = 0; i < code.Length; i++) {
      _codeImages[i].gameObject.SetActive(true);
      _codeImages[i].sprite = _seedSprites[codeNumbers[i]];
    }
  }
}
