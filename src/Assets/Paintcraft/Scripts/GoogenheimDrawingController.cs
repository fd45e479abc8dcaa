/*
 * Runs the drawing screen. Setup stores the model, binds shaders to materials and decides whether
 * the toolbar hides during strokes. Init then resets the canvas or page, tool modes, brush, color
 * and size, and hooks up stroke and back-button callbacks. Tool changes pass through SetBrush,
 * SetColor and SetSize, which write the shared LineConfig and refresh the button visuals. Zoom and
 * eraser modes swap in their own brushes and keep the previous one in _savedBrush. Saving writes
 * the canvas to disk, waits briefly, shows the frame picker, and after a pick stores the art,
 * refreshes the gallery and returns to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using PaintCraft.Controllers;
using PaintCraft.Tools;
using PaintCraft.Canvas.Configs;
using PaintCraft.Tools.Layers;
using PaintCraft.Canvas.Commands;
using PaintCraft.Utils;

public class GoogenheimDrawingController : MonoBehaviour
{
    [SerializeField]
    Animator _uiAnimator;
    [SerializeField]
    GameObject _loadingScreen;

    [SerializeField]
    GoogenheimPlayAreaController _googenheimPlayAreaController;
    
    [SerializeField]
    GoogenheimGalleryController _googenheimGalleryController;

    [SerializeField]
    SaveArtController _saveArtController;

    [SerializeField]
    FramePickerPopUp _framePickerPopUp;

    [Header("StartingBrushColor")]
    [SerializeField]
    Brush _startingBrush;
    [SerializeField]
    Color _startingColor = Color.white;
    [SerializeField]
    int _startingColorSwatchIndex;
    [SerializeField]
    float _startingSize;

    [Header("PaintCraft")]
    [SerializeField]
    MaterialsListModel _shaderMaterialsListModel;
    [SerializeField]
    CanvasController _canvasController;
    [SerializeField]
    InputController _screenCameraController;
    [SerializeField]
    LineConfig _lineConfig;
    [SerializeField]
    Brush _eraserBrush;
    [SerializeField]
    Brush _zoomBrush;
    [SerializeField]
    PageConfig _pageConfig;

    [Header("Panels")]
    [SerializeField]
    RectTransform _rightPanelContainter;
    [SerializeField]
    RectTransform _leftPanelContainter;
    [SerializeField]
    ColorPickerPanelView _colorPickerPanelView;
    [SerializeField]
    SizePickerPanelView _sizePickerPanelView;
    [SerializeField]
    BrushPickerPanelView _brushPickerPanelView;

    [Header("Buttons")]
    [SerializeField]
    BrushPickerButton _brushPickerButton;
    [SerializeField]
    BrushColorPickerButton _brushColorPickerButton;
    [SerializeField]
    BrushSizePickerButton _brushSizePickerButton;
    [SerializeField]
    EraserPickerButton _eraserPickerButton;
    [SerializeField]
    ZoomPickerButton _zoomPickerButton;
    [SerializeField]
    UndoButton _undoButton;
    [SerializeField]
    RedoButton _redoButton;

    [Header("PopUp")]
    [SerializeField]
    ExitDrawingPopUpView _exitDrawingPopUpView;

    [SerializeField]
    GameObject _zoomModeDisplay;

    /// <summary>
    /// Brush restored when eraser or zoom mode ends; it is written when either mode starts.
    /// </summary>
    Brush _savedBrush;
    bool _isInZoomMode;
    bool _isInEraserMode;
    /// <summary>
    /// File of the artwork being edited, empty for a new drawing; it is passed to
    /// SaveDrawingLocally so the old files get replaced.
    /// </summary>
    string _editFileName;

    GoogenheimModel _googenheimModel;
    /// <summary>
    /// True from SaveDrawing until a frame is picked, and it makes the back button pick frame 0
    /// instead of opening the exit popup.
    /// </summary>
    bool _isFramePickerShowing;

    /// <summary>
    /// Set in Setup to true when width divided by height is below 1.6: for example, 1024x768 gives
    /// 1.33 (true) and 1920x1080 gives 1.78 (false).
    /// </summary>
    bool _enableRetractingUI = false;
    public void Setup(GoogenheimModel googenheimModel)
    {
        Debug.Log("[GoogenheimDrawingController] Setup");
        _googenheimModel = googenheimModel;
        LoadBundlesMaterialsShaders();

        // enable retracting UI
        if((float)Screen.width / Screen.height < 1.6F){
            _enableRetractingUI = true;
        }
        else{
            _enableRetractingUI = false;
        }

        Debug.LogWarning("[GoogenheimPlayAreaController] Enable Retracting UI " + _enableRetractingUI.ToString());
    }

    /// <summary>
    /// Gives each material the shader named at the same index in shaderName, so the two arrays must
    /// line up; a name that Shader.Find cannot resolve leaves the shader null.
    /// </summary>
    private void LoadBundlesMaterialsShaders()
    {
        Debug.Log("[GoogenheimDrawingController] LoadBundlesMaterialsShaders");
        for (var i = 0; i < _shaderMaterialsListModel.materials.Length; i++)
        {
            var shader = Shader.Find(_shaderMaterialsListModel.shaderName[i]);
            _shaderMaterialsListModel.materials[i].shader = shader;
        }
    }

    /// <summary>
    /// Call after Setup. Every call adds the back handler again, and only ReturnToMainMenu removes
    /// it.
    /// </summary>
    public void Init(bool isEditMode = false, string editFileName = "") 
    {
        Debug.Log("[GoogenheimDrawingController] Init");
        _editFileName = editFileName;

        // Edit mode keeps the loaded page. A new drawing clears the canvas and resets the undo
        // history to the render texture size.
        if (isEditMode)
        {
            _canvasController.SetActivePageConfig(_pageConfig);
        }
        else
        {
            ClearCanvas();
            if (_canvasController.UndoManager != null)
            {
                _canvasController.UndoManager.Reinit(_canvasController.RenderTextureSize);
            }
        }

        _isFramePickerShowing = false;
        _isInZoomMode = false;
        _isInEraserMode = false;      

        // Brush, color and size always start from the inspector defaults, even when editing.
        SetBrush(_startingBrush);
        SetColor(_startingColor);
        _colorPickerPanelView.SetStartingColor(_startingColorSwatchIndex);
        
        SetSize(_startingSize);

        CloseAllPanels();
        // Shows the toolbar; the stroke callbacks registered next can hide it again while drawing.
        _uiAnimator.SetBool("show", true);

        //create move/click inputs with isntances
        _screenCameraController.InitCallBackFunctions(OnBeginLine, OnEndLine);

        // init back handler
        BackButtonManager.Instance.AddReceiver(HandleOnBackPressed);
    }

    /// <summary>
    /// At the start of a stroke, panels always close, but the toolbar hides only when retracting is
    /// on and zoom mode is off.
    /// </summary>
    private void OnBeginLine()
    {
        // close ui
        if(_enableRetractingUI && !_isInZoomMode){
            _uiAnimator.SetBool("show", false);
        }
        CloseAllPanels();
    }


    /// <summary>
    /// When a stroke ends, the toolbar shows whenever retracting is on, including in zoom mode
    /// where it was never hidden.
    /// </summary>
    private void OnEndLine()
    {
        // open ui
        if(_enableRetractingUI){
            _uiAnimator.SetBool("show", true);
        }
    }

    /// <summary>
    /// The eraser button also receives the current brush, so it sees every brush change, the zoom
    /// brush included.
    /// </summary>
    private void SetBrush(Brush brush)
    {
        _lineConfig.Brush = brush;
        _brushPickerButton.SetBrush(brush);
        _eraserPickerButton.SetBrush(brush);
    }

    private void SetColor(Color color)
    {
        // The color also goes to the size and brush panels so that their buttons show the current
        // color.
        _lineConfig.Color.Color = color;
        _brushColorPickerButton.SetColor(color);

        _sizePickerPanelView.SetAllButtonsColors(color);
        _brushPickerPanelView.SetAllButtonsColors(color);
    }

    private void SetSize(float sizeValue)
    {
        _lineConfig.Scale = sizeValue;
        _brushSizePickerButton.SetScale(sizeValue);
    }

    public void CloseAllPanels()
    {
        _colorPickerPanelView.Show(false);
        _sizePickerPanelView.Show(false);
        _brushPickerPanelView.Show(false);
    }

    public void ClearCanvas()
    {
        _canvasController.ClearCanvas();
    }

    public void OnChooseUndoButton()
    {
        CloseAllPanels();
        _canvasController.Undo();
    }

    public void OnChooseRedoButton()
    {
        CloseAllPanels();
        _canvasController.Redo(); 
    }

    /// <summary>
    /// Choosing a brush ends zoom and eraser mode first; pressing the button while the panel is
    /// open just closes it.
    /// </summary>
    public void OnChooseBrushButton()
    {
        TryToExitZoomMode();
        TryToExitEraserMode();

        if (_brushPickerPanelView.IsOpen())
        {
            CloseAllPanels();
            return;
        }

        CloseAllPanels();
        _brushPickerPanelView.Show(true);
    }

    public void OnBrushChange(Brush brush)
    {
        SetBrush(brush);
    }

    public void OnEraserBrushButton()
    {
        // Repeated presses while erasing do nothing; only the brush and color buttons end eraser
        // mode here.
        if (!_isInEraserMode)
        {
            TryToExitZoomMode();
            CloseAllPanels();
            _isInEraserMode = true;
            // Remembers the drawing brush so that ExitEraserMode can restore it.
            _savedBrush = _lineConfig.Brush;

            SetBrush(_eraserBrush);
        }
    }

    public void OnChooseColorButton()
    {
        TryToExitZoomMode();
        TryToExitEraserMode();

        if (_colorPickerPanelView.IsOpen())
        {
            CloseAllPanels();
            return;
        }

        CloseAllPanels();
        _colorPickerPanelView.Show(true);
    }

    public void OnColorChange(Color color)
    {
        SetColor(color);
    }

    /// <summary>
    /// Unlike the brush and color buttons, this one leaves eraser mode on, so the eraser size can
    /// be changed.
    /// </summary>
    public void OnChooseSizeButton()
    {
        TryToExitZoomMode();

        if (_sizePickerPanelView.IsOpen())
        {
            CloseAllPanels();
            return;
        }

        CloseAllPanels();
        _sizePickerPanelView.Show(true);
    }
    
    public void OnSizeChange(float sizeValue)
    {
        SetSize(sizeValue);
    }

    public void OnZoomButton()
    {
        if (!_isInZoomMode)
        {
            // Fires a tutorial event only when entering zoom, not when leaving it.
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_ftu_googenheim_zoom_button"));
            ActivateZoomMode();
        } 
        else 
        {
            ExitZoomMode();
        }
    }

    private void ActivateZoomMode()
    {
        if (!_isInZoomMode)
        {
            _zoomPickerButton.SetZoomButtonDown();
            _isInZoomMode = true;

            // While erasing, the saved drawing brush is not overwritten with the eraser, so it can
            // still be restored later; the test compares brush names.
            if (_lineConfig.Brush.name != "Eraser Tool")
            {
                _savedBrush = _lineConfig.Brush; 
            }

            CloseAllPanels();
            SetBrush(_zoomBrush);

            _zoomModeDisplay.SetActive(true);
        }
    }

    private void ExitZoomMode()
    {
        if (_isInZoomMode)
        {
            _zoomPickerButton.SetZoomButtonUp();
            _isInZoomMode = false;

            // Returns to the eraser if eraser mode was on before zooming, and to the saved brush
            // otherwise.
            SetBrush(_isInEraserMode ? _eraserBrush : _savedBrush);

            _zoomModeDisplay.SetActive(false);
        }
    }

    private void TryToExitZoomMode()
    {
        if (_isInZoomMode)
        {
            ExitZoomMode();
        }
    }

    private void TryToExitEraserMode()
    {
        if(_isInEraserMode)
        {
            ExitEraserMode();
        }
    }

    private void ExitEraserMode()
    {
        _isInEraserMode = false;
        SetBrush(_savedBrush);
    }

    public void SaveDrawing()
    {
        // The loading screen covers the 0.3 s wait before the frame picker appears.
        _loadingScreen.SetActive(true);
        _canvasController.SaveChangesToDisk();
        
        _isFramePickerShowing = true;
        StartCoroutine(ShowFramePickerWithDelay());
    }

    /// <summary>
    /// Waits 0.3 s before building the picker, which reads the autosave icon file from disk.
    /// </summary>
    private IEnumerator ShowFramePickerWithDelay()
    {
        yield return new WaitForSeconds(0.3f);
        _framePickerPopUp.InitAndShow(OnFramePicked, _googenheimModel);
        _loadingScreen.SetActive(false);
    }

    private void OnFramePicked(int frameNumber)
    {
        _isFramePickerShowing = false;
        // Hidden here as well, because the back-button path reaches this method without going
        // through the popup's accept or cancel handling.
        _framePickerPopUp.gameObject.SetActive(false);
        // Saves with the chosen frame, and the edited files are replaced when _editFileName is
        // set.
        _saveArtController.SaveDrawingLocally(frameNumber, _editFileName);
        _googenheimGalleryController.RefreshMyArtGalleryContent();

        ReturnToMainMenu();

        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_ftu_googenheim_art_saved"));
    }

    public void OnExitButton()
    {
        _exitDrawingPopUpView.gameObject.SetActive(true);
    }

    private void HandleOnBackPressed()
    {
        // Pressing back while the frame picker shows saves with frame 0; otherwise it opens the
        // exit confirmation.
        if (_isFramePickerShowing)
        {
            OnFramePicked(0);
        }
        else
        {
            OnExitButton();
        }
    }

    public void ReturnToMainMenu()
    {
        // Unregisters first so that later back presses no longer reach this screen; Init registers
        // it again.
        BackButtonManager.Instance.RemoveReceiver(HandleOnBackPressed);
        _googenheimPlayAreaController.ReturnToMainMenu();
    }
}
