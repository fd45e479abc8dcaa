/*
 * Two-step menu for choosing an egg-match mode: Classic leads to a difficulty panel, while Set,
 * Time and Survival start at once. Each start calls the controller given to init and then hides
 * both panels and the menu itself. Buttons are wired only in init, so a menu shown before init has
 * buttons with no effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeSelectionView : MonoBehaviour
{
    [SerializeField] private GameObject _modePanel;
    [SerializeField] private GameObject _difficultyPanel;
    
    [SerializeField] private Button _classicModeButton;
    [SerializeField] private Button _setModeButton;
    [SerializeField] private Button _timeModeButton;
    [SerializeField] private Button _survivalModeButton;
    
    [SerializeField] private Button _easyButton;
    [SerializeField] private Button _mediumButton;
    [SerializeField] private Button _hardButton;
    
    private EggMatchMiniGameController _eggMatchMiniGameController;

    /// <summary>
    /// Passed to the controller when a Classic difficulty button is pressed.
    /// </summary>
    public enum DifficultyMode
    {
        EASY,
        MEDIUM,
        HARD
    };

    private void Awake()
    {
        HideAllPanels();
    }

    private void OnDestroy()
    {
        RemoveListeners();
    }

    /// <summary>
    /// Also deactivates the root object, so ShowModeSelection has to reactivate it.
    /// </summary>
    private void HideAllPanels()
    {
        _modePanel.SetActive(false);
        _difficultyPanel.SetActive(false);
        gameObject.SetActive(false);
    }

    private void AddListeners()
    {
        _classicModeButton.onClick.AddListener(OnClassicMode);
        _setModeButton.onClick.AddListener(OnSetMode);
        _timeModeButton.onClick.AddListener(OnTimeMode);
        _survivalModeButton.onClick.AddListener(OnSurvivalMode);
        _easyButton.onClick.AddListener(OnEasy);
        _mediumButton.onClick.AddListener(OnMedium);
        _hardButton.onClick.AddListener(OnHard);
    }

    /// <summary>
    /// Removes every runtime listener on these buttons, including any added outside this class.
    /// </summary>
    private void RemoveListeners()
    {
        _classicModeButton.onClick.RemoveAllListeners();
        _setModeButton.onClick.RemoveAllListeners();
        _timeModeButton.onClick.RemoveAllListeners();
        _survivalModeButton.onClick.RemoveAllListeners();
        
        _easyButton.onClick.RemoveAllListeners();
        _mediumButton.onClick.RemoveAllListeners();
        _hardButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Each call adds another listener to every button, so calling it twice starts a mode twice per
    /// click.
    /// </summary>
    public void init(EggMatchMiniGameController eggMatchMiniGameController)
    {
        _eggMatchMiniGameController = eggMatchMiniGameController;
        AddListeners();
    }

    public void ShowModeSelection()
    {
        _modePanel.SetActive(true);
        gameObject.SetActive(true);
    }

    private void ShowDifficultySelection()
    {
        _modePanel.SetActive(false);
        _difficultyPanel.SetActive(true);
    }

    private void OnSetMode()
    {
        _eggMatchMiniGameController.StartSetMode();
        HideAllPanels();
    }
    
    private void OnTimeMode()
    {
        _eggMatchMiniGameController.StartTimeMode();
        HideAllPanels();
    }

    private void OnSurvivalMode()
    {
        _eggMatchMiniGameController.StartSurvivalMode();
        HideAllPanels();
    }

    /// <summary>
    /// Classic needs a difficulty first, so it switches panels instead of starting a game.
    /// </summary>
    private void OnClassicMode()
    {
        ShowDifficultySelection();
    }

    private void OnEasy()
    {
        _eggMatchMiniGameController.StartClassicMode(DifficultyMode.EASY);
        HideAllPanels();
    }

    private void OnMedium()
    {
        _eggMatchMiniGameController.StartClassicMode(DifficultyMode.MEDIUM);
        HideAllPanels();
    }

    private void OnHard()
    {
        _eggMatchMiniGameController.StartClassicMode(DifficultyMode.HARD);
        HideAllPanels();
    }
}
