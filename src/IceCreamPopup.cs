/*
 * Configures and shows a popup with a heading, body text and the player's moshling thumbnail. Each
 * button listener removes itself, hides the popup and then runs its callback, so a callback fires
 * at most once per Setup.
 */
using UnityEngine.UI;
using UnityEngine;

public class IceCreamPopUp : MonoBehaviour
{
    [SerializeField]
    private Button                          _okButton;
    [SerializeField]
    private Button                          _exitButton;
    [SerializeField]
    private Text                            _headingText;
    [SerializeField]
    private Text                            _bodyText;
    [SerializeField]
    private Image                           _playerImage;

    public void Setup(MoshlingModel playerMoshling, string header, string body, System.Action onDismissed, System.Action onExit = null)
    {
        _headingText.text = header;
        _bodyText.text = body;
        // Clearing first stops listeners from an earlier Setup call piling up on a reused popup.
        _okButton.onClick.RemoveAllListeners();
        _okButton.onClick.AddListener(()=>
            {
                _okButton.onClick.RemoveAllListeners();
                gameObject.SetActive(false);
                onDismissed();
            });

        // The exit button is wired only when it exists and a callback is given; otherwise any
        // listeners it already has are left as they are.
        if (_exitButton != null
            && onExit != null)
        {
            _exitButton.onClick.RemoveAllListeners();
            _exitButton.onClick.AddListener(()=>
                {
                    _exitButton.onClick.RemoveAllListeners();
                    gameObject.SetActive(false);
                    onExit();
                });
        }

        MoshlingLoader.LoadThumbnail(playerMoshling.moshlingInfo, _playerImage);
        gameObject.SetActive(true);
    }
}
