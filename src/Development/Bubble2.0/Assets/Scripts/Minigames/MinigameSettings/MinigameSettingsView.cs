/*
 * Pause menu for minigames. Show pauses the minigame, adds a blur to the main camera and scales in
 * a panel with continue, retry and exit buttons, then freezes all DOTween tweens and GAF clips.
 * Hide reverses these steps once the panel has scaled out. Setup must run before Show, since it
 * stores the minigame interface, finds the blur shader and reads the return location from the
 * scene parameters.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class MinigameSettingsView : MonoBehaviour
{
    [SerializeField]
    private GameObject _panelGroup;

    [SerializeField]
    private GameObject _inputBlocker;
    
    [SerializeField]
    private Button _continueButton;

    [SerializeField]
    private Button _retryButton;

    [SerializeField]
    private Button _exitButton;
    
    private AbstractMinigameInterface _minigameInterface;
    
    /// <summary>
    /// Non-null from Show until Hide's scale-out completes; Show ignores calls while it is set.
    /// </summary>
    private Blur _blurEffect;
    private Shader _shaderReference;

    /// <summary>
    /// GAF clips paused by Show, kept so that Hide resumes the same set.
    /// </summary>
    private Object[] _gafAnimations;

    private string _returnLocation;
    

    public void Setup(AbstractMinigameInterface minigameInterface, object[] sceneParams)
    {
        _minigameInterface = minigameInterface;
        
        _panelGroup.SetActive(false);
        _inputBlocker.SetActive(false);
        // Found once here and assigned to each Blur component that Show adds.
        _shaderReference = Shader.Find("Hidden/BlurEffectConeTap");

        ParseSceneParams(sceneParams);
    }

    public void Show()
    {
        if (_blurEffect == null)
        {
            _minigameInterface.TogglePaused(true);

            _blurEffect = Camera.main.gameObject.AddComponent<Blur>();
            _blurEffect.blurShader = _shaderReference;
            _blurEffect.enabled = true;
            _panelGroup.transform.localScale = Vector3.zero;
            
            _panelGroup.SetActive(true);
            _inputBlocker.SetActive(true);
            // Buttons and the back key are wired only after the scale-in finishes, and DOTween is
            // paused only then, so this tween is not frozen halfway.
            _panelGroup.transform.DOScale(Vector3.one, 0.25f).OnComplete(() =>
            {
                AddListeners();
                DOTween.PauseAll();
                _gafAnimations = FindObjectsOfType(typeof(GAF.Core.GAFBakedMovieClip));
                for (var i = 0; i < _gafAnimations.Length; i++)
                {
                    ((GAF.Core.GAFBakedMovieClip)_gafAnimations[i]).pause();
                }
            });
        }
    }

    /// <summary>
    /// Only the second element is read, as the location Exit returns to; a missing or non-string
    /// element leaves it null.
    /// </summary>
    private void ParseSceneParams(object[] sceneParams)
    {
        if (sceneParams != null && sceneParams.Length > 1)
        {
            _returnLocation = (sceneParams[1] as string);
        }
    }

    private void Hide()
    {
        RemoveListeners();
        // Resumes the tweens paused in Show before the scale-out starts.
        DOTween.PlayAll();
        _panelGroup.transform.DOScale(Vector3.zero, 0.25f).OnComplete(() =>
        {
            _panelGroup.SetActive(false);
            _inputBlocker.SetActive(false);
            
            // Removes the Blur component that Show added; clearing the field lets the next Show
            // run again.
            Destroy(_blurEffect);
            _blurEffect = null;
            
            _minigameInterface.TogglePaused(false);
            
            for (var i = 0; i < _gafAnimations.Length; i++)
            {
                ((GAF.Core.GAFBakedMovieClip)_gafAnimations[i]).play();
            }
        });
    }

    private void AddListeners()
    {
        _continueButton.onClick.AddListener(OnContinuePressed);
        _retryButton.onClick.AddListener(OnRetryPressed);
        _exitButton.onClick.AddListener(OnExitPressed);
        
        // The back key closes the menu the same way Continue does.
        BackButtonManager.Instance.AddReceiver(Hide);
    }

    private void RemoveListeners()
    {
        _continueButton.onClick.RemoveListener(OnContinuePressed);
        _retryButton.onClick.RemoveListener(OnRetryPressed);
        _exitButton.onClick.RemoveListener(OnExitPressed);
        
        BackButtonManager.Instance.RemoveReceiver(Hide);
    }

    private void OnContinuePressed()
    {
        Hide();
    }

    private void OnRetryPressed()
    {
        Hide();
        // Reloads the active scene by requesting it as a play area.
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(SceneManager.GetActiveScene().name, null));
    }

    private void OnExitPressed()
    {
        Hide();

        string location;
        // Without a return location, EggHunt, EggGrab and EggSlide return to Sanctuary and any
        // other scene returns to Arcade.
        if (string.IsNullOrEmpty(_returnLocation))
        {
            List<string> easterMinigames = new List<string>() {"EggHunt", "EggGrab", "EggSlide"};
            string currMinigame = SceneManager.GetActiveScene().name;

            if (easterMinigames.Contains(currMinigame))
            {
                location = "Sanctuary";
            }
            else
            {
                location = "Arcade";
            }
        }
        else
        {
            location = _returnLocation;
        }
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(location, null));
        
    }
}
