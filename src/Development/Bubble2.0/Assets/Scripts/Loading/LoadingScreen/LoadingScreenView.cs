/*
 * Drives the loading screen used at bootstrap and between scenes, showing a per-scene hint and a
 * progress bar split evenly across a fixed number of tasks. Init must run first to index the hint
 * models by scene name. Setup must supply the callbacks invoked once the screen is in place and
 * after it is removed. A loader then calls InitProgress, pushes the current task's fraction
 * through UpdateProgressAmount when the polled callback runs, calls AddTaskCompleted per task, and
 * ends with LoadingTaskFinished and HideLoadingScreen.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreenView : MonoBehaviour, ILoadingScreenView 
{
    [SerializeField]
    private LoadingHintsModel _loadingHintsModel;

    [SerializeField]
    private RectTransform _loadingScreen;
    
    [SerializeField]
    private Image _loadingBar;
    
    [SerializeField]
    private Image _hintImage;
    
    [SerializeField]
    private Text _titleLabel;
    
    [SerializeField]
    private Text _descriptionLabel;
    
    [SerializeField]
    private Text _pourcentageLabel;
    
    /// <summary>
    /// Scene name to hint model, filled by Init.
    /// </summary>
    private Dictionary<string, LoadingHintModel> _loadingHints = new Dictionary<string, LoadingHintModel>();

    private Action _onLoadingScreenInPlace;
    private Action _onLoadingScreenRemoved;
    
    private const string LOADING = "LOADING";
    
    // Tasks
    private float _loadingProgress;
    /// <summary>
    /// _taskCompleted counts finished tasks, _loadingProgress is the current task's fraction from 0
    /// to 1, and _subTaskPercentage is each task's share of the bar.
    /// </summary>
    private int _taskCompleted;
    private float _subTaskPercentage;
    private Action _onProgressUpdate;
    private bool _isLoading;
    private int  _secretTapsAmount;
    
    // Params
    private bool _isBootstrap;
    private bool _showPourcentage;
    
    
    public void Init()
    {
        Debug.Log("[LoadingScreenView] Init");
        
        for (int i = 0; i < _loadingHintsModel.loadingHintModelArray.Length; i++)
        {
            // Dictionary.Add throws if two hint models share a scene name.
            _loadingHints.Add(_loadingHintsModel.loadingHintModelArray[i].sceneName, _loadingHintsModel.loadingHintModelArray[i]);
        }
    }

    
    /// <summary>
    /// Bootstrap variant of Show: no hint is chosen and the in-place callback is not invoked;
    /// InitProgress later writes the task name into the description label.
    /// </summary>
    public void BootstrapSetup()
    {
        _isBootstrap = true;
        
        _loadingProgress = 0;
        _loadingBar.fillAmount = 0;
        _secretTapsAmount = 0;
        

        _titleLabel.text = LOADING;
        _descriptionLabel.text = "";
        
        
        gameObject.SetActive(true);
    }
    
    
    public void Setup(Action onLoadingScreenInPlace, Action onLoadingScreenRemoved)
    {
        _onLoadingScreenInPlace = onLoadingScreenInPlace;
        _onLoadingScreenRemoved = onLoadingScreenRemoved;
    }

    
    /// <summary>
    /// Resets progress and the secret tap counter, picks the hint, then invokes the in-place
    /// callback, which Setup must have provided.
    /// </summary>
    public void Show(string sceneName)
    {
        _isBootstrap = false;
        
        _loadingProgress = 0;
        _loadingBar.fillAmount = 0;
        _secretTapsAmount = 0;
        _isLoading = false;
        
        InitHint(sceneName);
        
        gameObject.SetActive(true);
        
        _onLoadingScreenInPlace.Invoke();
    }

    /// <summary>
    /// Falls back to the default title and image when the scene has no hint model, either localized
    /// text comes back empty, or the sprite's texture is at most one pixel high.
    /// </summary>
    private void InitHint(string sceneName)
    {
        var error = false;
        
        string titleText = "";
        string description = "";
        Sprite sprite = null;
        
        if (_loadingHints.ContainsKey(sceneName))
        {
            var hintModel = _loadingHints[sceneName];
            
            // Integer Random.Range excludes its upper bound, so with 3 variations the index is 0,
            // 1 or 2.
            var hintIndex = UnityEngine.Random.Range(0, hintModel.hintsVariationAmount);
            // Keys come from the lower-cased scene name, e.g. scene Arcade with index 1 reads
            // arcade_hint_title and arcade_hint_1.
            titleText = LocalizationManager.GetText(hintModel.sceneName.ToLower() + "_hint_title");

            if (string.IsNullOrEmpty(titleText))
            {
                error = true;
            }
            
            description = LocalizationManager.GetText(hintModel.sceneName.ToLower() + "_hint_" + hintIndex);

            if (string.IsNullOrEmpty(description))
            {
                error = true;
            }
            
            sprite = Singleton<AssetBundleLibrary>.Instance.LoadSprite(AssetBundleType.SCENES, hintModel.bundleName, hintModel.spriteName);

            if (sprite.texture.height <= 1)
            {
                error = true;
            }
        }
        else
        {
            error = true;
        }

        if (!error)
        {   
            _titleLabel.text = titleText.ToUpper();
            _descriptionLabel.text = description.ToUpper();
            _hintImage.sprite = sprite;
        }
        else
        {
            Debug.LogWarning("[LoadingScreenView] Error loading Hint : " + sceneName);
            LoadDefaultBuster();
        }
    }

    private void LoadDefaultBuster()
    {
        _titleLabel.text = LOADING;
        _descriptionLabel.text = "";
        // Default image is the Buster sprite from the shared_base scene bundle.
        _hintImage.sprite = Singleton<AssetBundleLibrary>.Instance.LoadSprite(AssetBundleType.SCENES, "shared_base", "Buster");
    }


    /// <summary>
    /// Resets the bar, sets each task's share to 1 / totalTasks and turns on the per-frame update.
    /// </summary>
    public void InitProgress(string name, int totalTasks, Action onProgressUpdate, bool showPourcentage = false)
    {
        Debug.Log("[LoadingScreenView] InitProgress");
        
        _showPourcentage = showPourcentage;
        
        _pourcentageLabel.gameObject.SetActive(showPourcentage);
        
        _loadingProgress = 0;
        _loadingBar.fillAmount = 0;
        
        SetPourcentageLabel(0);

        // Only the bootstrap screen displays the task name; a scene load keeps its hint
        // description.
        if (_isBootstrap)
        {
            _descriptionLabel.text = name;
        }
        
        _subTaskPercentage = 1f / totalTasks;
        _onProgressUpdate = onProgressUpdate;
        
        _taskCompleted = 0;
        
        _isLoading = true;
    }


    /// <summary>
    /// Rounds to a whole percent, e.g. 0.3 shows 30%; nothing is written when InitProgress disabled
    /// the label.
    /// </summary>
    private void SetPourcentageLabel(float value)
    {
        if (_showPourcentage)
            _pourcentageLabel.text = Mathf.RoundToInt(value * 100f) + "%";
    }


    public void UpdateProgressAmount(float loadingProgress)
    {
        _loadingProgress = loadingProgress;
    }


    public void AddTaskCompleted()
    {
        _taskCompleted++;
        
        // Resetting the fraction stops the finished task from being counted again when the next
        // task starts reporting.
        _loadingProgress = 0;
    }

    private void Update()
    {
        if (_isLoading)
        {
            // The callback is polled every frame so the caller can push the current task's
            // fraction before the bar is computed.
            _onProgressUpdate();
            
            // E.g. 4 tasks, 1 completed and the current task at 0.2 gives 0.25 + 0.05 = 0.3.
            var progress = _taskCompleted * _subTaskPercentage + _loadingProgress * _subTaskPercentage;

            _loadingBar.fillAmount = progress;
           
            
            SetPourcentageLabel(progress);

        }
    }


    /// <summary>
    /// Forces a full bar and stops per-frame updates, so later progress reports are no longer
    /// drawn.
    /// </summary>
    public void LoadingTaskFinished()
    {
        Debug.Log("[LoadingScreenView] LoadingTaskFinished");

        _loadingBar.fillAmount = 1f;
        
        _isLoading = false;
    }


    public void HideLoadingScreen()
    {
        Debug.Log("[LoadingScreenView] HideLoadingScreen");

        _isLoading = false;
        
        // Calls the removal handler directly, with no animation.
        OnLoadingScreenAnimatedOut();

    }


    /// <summary>
    /// Deactivates the screen, restores the default labels, clears the hint image and then invokes
    /// the removed callback from Setup.
    /// </summary>
    private void OnLoadingScreenAnimatedOut()
    {
        gameObject.SetActive(false);

        _titleLabel.text = LOADING;
        _descriptionLabel.text = "";
        _hintImage.sprite = null;
            
        Debug.Log("[LoadingScreenView] OnLoadingScreenAnimatedOut");

        _onLoadingScreenRemoved();
    }


    /// <summary>
    /// Ten taps send a customer service email and restart the count; Show and BootstrapSetup also
    /// reset it.
    /// </summary>
    public void OnSecretTap()
    {
        _secretTapsAmount++;
        if (_secretTapsAmount >= 10)
        {
            _secretTapsAmount = 0;
            Debug.LogError("[LoadingScreenView] CustomerServiceMail SecretTap !");
            CustomerServiceMail.SendEmail();
        }
    }
}
