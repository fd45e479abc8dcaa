/*
 * Hands out ice cream, sauce and topping sprites set in the inspector, using each ID directly as
 * an array index.
 */
using UnityEngine;

public class IceCreamAssetManager : MonoBehaviour 
{
	[SerializeField] private Sprite[] _iceCreamDraggedSprites = null;
	[SerializeField] private Sprite[] _iceCreamPlacedSprites = null;

	[SerializeField] private Sprite[] _sauceDraggedSprites = null;
	[SerializeField] private Sprite[] _saucePlacedSprites = null;

	[SerializeField] private Sprite[] _toppingSprites = null;

	#region IceCream

	public Sprite GetDraggedIceCream(int iceCreamID)
	{
		// Dragged and placed arrays are read with the same ID, so their entries must line up; an
		// ID outside an array throws IndexOutOfRangeException.
		return _iceCreamDraggedSprites[iceCreamID];
	}

	public Sprite GetPlacedIceCream(int iceCreamID)
	{
		return _iceCreamPlacedSprites[iceCreamID];
	}

	#endregion

	#region Sauce

	public Sprite GetDraggedSauce(int sauceID)
	{
		return _sauceDraggedSprites[sauceID];
	}

	public Sprite GetPlacedSauce(int sauceID)
	{
		return _saucePlacedSprites[sauceID];
	}

	#endregion

	#region Topping

	public Sprite GetTopping(int toppingID)
	{
		return _toppingSprites[toppingID];
	}

	#endregion
}
