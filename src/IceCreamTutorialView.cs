/*
 * Shows a tutorial panel with a localized header; OnTutorialEnd hides the panel again.
 */
using UnityEngine;
using UnityEngine.UI;

public class IceCreamTutorialView : MonoBehaviour
{
    [SerializeField]
    private Text                _headerLabel;
    [SerializeField]
    private Animator            _animator;

    public void Show()
    {
        _headerLabel.text = LocalizationManager.GetText("tutorial_icecream_header");
        gameObject.SetActive(true);
    }

    private void OnTutorialEnd()
    {
        gameObject.SetActive(false);
    }
}
