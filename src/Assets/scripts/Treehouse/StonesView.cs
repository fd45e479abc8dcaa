/*
 * Applies one tint colour to every stone sprite renderer in the array.
 */
using UnityEngine;

public class StonesView : MonoBehaviour
{
	[SerializeField] private SpriteRenderer[] _stones;
	
	public void SetColor(Color color)
	{
		for (int i = 0; i < _stones.Length; i++)
		{
			_stones[i].color = color;
		}
	}
}
