/*
 * Colours one page indicator image black when it marks the current page and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryPageIndicator : MonoBehaviour {

	[SerializeField]
	private Image _image;

    public void SetToCurrent (bool value)
    {
        if (value)
        {
            _image.color = Color.black;
        }
        else
        {
            _image.color = Color.white;
        }
    }


}
