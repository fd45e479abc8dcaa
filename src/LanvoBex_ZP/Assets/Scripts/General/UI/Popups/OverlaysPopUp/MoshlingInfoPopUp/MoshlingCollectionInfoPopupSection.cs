/*
 * One text or code section of the info popup. It shows or hides itself along with an optional
 * header, and renders a digit code as seed sprites.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MoshlingCollectionInfoPopupSection : MonoBehaviour
{
	[SerializeField] private GameObject _header;
	[SerializeField] private Text _headerText;
	[SerializeField] private Text _details;
	[SerializeField] private GameObject _codeParent;
	[SerializeField] private Sprite[] _seedSprites;
	[SerializeField] private Image[] _codeImages;

	public void Show(bool value)
	{
		// The header may be unassigned, so it is toggled only when present.
		if (_header != null)
		{
			_header.SetActive(value);
		}
		gameObject.SetActive(value);
	}

	public void SetHeaderText(string text)
	{
		if (_header != null)
		{
			_headerText.text = text;
		}
	}

	public void SetDetailsLabelText(string text)
	{
		_details.text = text;
	}

	public void SetCodeDetails(string code)
	{
		// Each character becomes its digit value, so "307" gives 3, 0 and 7, each picking a seed
		// sprite by index. Every image is hidden first, then one is shown per character, so the
		// code must hold only such digits and be no longer than _codeImages.
		int[] moshlingCodeValues = code.Select(o => o - '0').ToArray();
		for (int i = 0; i < _codeImages.Length; i++)
		{
			_codeImages[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < code.Length; i++)
		{
			_codeImages[i].gameObject.SetActive(true);
			_codeImages[i].sprite = _seedSprites[moshlingCodeValues[i]];
		}
	}
}
