/*
 * Shows a popup where the player picks a frame for the artwork just saved. InitAndShow loads the
 * autosave icon file into a texture, resets the scroll position and tick marks, and previews frame
 * 0 through GalleryFrameSelector. Frame icons call OnChangeFrame, which clears every tick, records
 * the number and rebuilds the preview with the same texture. Accept sends an analytics event and
 * passes the chosen number to the callback given to InitAndShow. Accept and cancel both hide the
 * popup and drop the texture. InitAndShow must run before accept, because the callback is only set
 * there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PaintCraft.Controllers;
using PaintCraft.Canvas.Configs;
using PaintCraft.Utils;
using PaintCraft.Tools.Layers;
using PaintCraft.Canvas.Commands;
using System.IO;

public class FramePickerPopUp : MonoBehaviour
{
    [SerializeField]
    Text _titleLabel;
    [SerializeField]
    RectTransform _scrollContent;
    [SerializeField]
    GalleryFrameSelector _frameSelector;

    [SerializeField]
    GalleryFrameIcon[] _frameIcons;

    Texture _artTexture;

    int _frameNumber;
    Action<int> _onPick;
    
    Vector3 _startPosition;

    void Awake()
    {
        _titleLabel.text = LocalizationManager.GetText("googenheim_frame_picker_popup");
        // Stored once so that every later showing can scroll the list back to where the scene
        // placed it.
        _startPosition = _scrollContent.localPosition;
    }

    public void InitAndShow(Action<int> onPick, GoogenheimModel googenheimModel)
    {
        _onPick = onPick;

        // Reads the file synchronously, so a missing file throws here before the popup becomes
        // visible.
        byte[] fileData = System.IO.File.ReadAllBytes(googenheimModel.autoSaveIconFullPath);
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(fileData); //..this will auto-resize the texture dimensions.
        _artTexture = tex;

        ClearPickSelection();
        _scrollContent.localPosition = _startPosition;

        _frameNumber = 0;
        // Frame 0 is preselected on every showing, so accepting without touching an icon picks
        // frame 0.
        _frameIcons[_frameNumber].Tick();
        _frameSelector.SetFrame(_frameNumber);
        _frameSelector.SetArtTexture(tex);

        gameObject.SetActive(true);
    }

    private void ClearPickSelection()
    {
        for (var i = 0; i < _frameIcons.Length; i++)
        {
            _frameIcons[i].Untick();
        }
    }

    public void OnChangeFrame(int frameNumber)
    {
        // Unticks all icons; the clicked GalleryFrameIcon ticks itself after this returns.
        ClearPickSelection();
        _frameNumber = frameNumber;

        // Detaches the texture from the old frame before SetFrame changes which frame is selected,
        // so the hidden frame no longer holds it.
        _frameSelector.ClearArtTexture();
        _frameSelector.SetFrame(frameNumber);
        _frameSelector.SetArtTexture(_artTexture);
    }

    public void OnAcceptClicked()
    {
        Clear();
        // The frame number is sent to analytics as a float value.
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.CUST_googenheim_frame_select, new Dictionary<string, object>{ { "frameNumber", (float)_frameNumber } }));
		_onPick(_frameNumber);
    }

    private void Clear()
    {
        _frameSelector.ClearArtTexture();
        _artTexture = null;
        gameObject.SetActive(false);
        // Asks Unity to free assets that are no longer referenced, now that the texture references
        // above have been dropped.
        Resources.UnloadUnusedAssets();
    }

    public void OnCancelClicked()
    {
        Clear();
    }
}
