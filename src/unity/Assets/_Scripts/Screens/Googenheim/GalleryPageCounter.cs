/*
 * Page indicator dot that swaps between its on and off sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryPageCounter : MonoBehaviour {
    [SerializeField] private Image _img;
    [SerializeField] private Sprite _onSprite;
    [SerializeField] private Sprite _offSprite;

    public void SetActive() {
        _img.sprite = _onSprite;
    }

    public void SetInactive() {
        _img.sprite = _offSprite;
    }
}
