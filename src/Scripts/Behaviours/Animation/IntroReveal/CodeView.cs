using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A moshling's secret code shown as seeds: each digit of the code picks its seed sprite, one image a digit.
/// </summary>
public class CodeView : MonoBehaviour
{
    [SerializeField] private Sprite[] _seedSprites;
    [SerializeField] private Image[] _codeImages;

    public void SetCodeDetails(string code)
    {
        int[] codeValues = code.Select(o => o - '0').ToArray();
        for (int i = 0; i < _codeImages.Length; i++)
        {
            _codeImages[i].gameObject.SetActive(i < codeValues.Length);
            if (i < codeValues.Length)
            {
                _codeImages[i].sprite = _seedSprites[codeValues[i]];
            }
        }
    }
}
