/*
 * Streams the device camera into a RawImage preview and repeatedly decodes its frames with ZXing,
 * raising onCodeScanned with the text of the first code found. Start creates and plays the
 * WebCamTexture. FinishSetup then waits for the first updated frame, sizes the pixel buffer,
 * orients the preview and launches ContinuousScan, which checks rotation and decodes every half
 * second. A successful decode stops all coroutines, so scanning stays paused until RestartScanning
 * runs setup again. Destroy stops the camera and drops the texture, buffer and reader.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

/// <summary>
/// Serializable UnityEvent with a string argument, carrying decoded code text to listeners.
/// </summary>
[System.Serializable]
public class UnityStringEvent : UnityEngine.Events.UnityEvent<string>
{
}

public class QrScanWebcamTexture : MonoBehaviour
{
    [HideInInspector] public UnityStringEvent onCodeScanned = new UnityStringEvent();

    [SerializeField] private RawImage _preview;

    private WebCamTexture _webcamTexture;
    /// <summary>
    /// Reused frame buffer of width × height pixels, allocated once the camera reports real
    /// dimensions.
    /// </summary>
    private Color32[] _webcamData;
    private IBarcodeReaderGeneric _barcodeReader;

    private int _webcamTextureHeight;
    private int _webcamTextureWidth;

    /// <summary>
    /// Rotation recorded at the last orientation setup and compared on every scan to detect a
    /// change.
    /// </summary>
    private int _lastVideoRotationAngle;
    
    private void Start()
    {
        InitWebCam();
    }

    private void InitWebCam()
    {
        Debug.Log("[QrScanWebcamTexture] InitWebCam");

        _barcodeReader = new BarcodeReaderGeneric();
        _webcamTexture = new WebCamTexture();
        // Requests 12 frames per second; the camera may deliver a different rate.
        _webcamTexture.requestedFPS = 12;
        _preview.texture = _webcamTexture;
        
        _webcamTexture.Play();

        StartCoroutine(FinishSetup());
    }
    
    public void RestartScanning()
    {
        // Stops any running scan loop first so that two loops cannot decode at once, then waits
        // for a fresh frame and measures it again before scanning.
        StopAllCoroutines();
        StartCoroutine(FinishSetup());
    }

    /// <summary>
    /// Flips the preview with negative scale to match the camera's rotation and mirroring. A
    /// vertically mirrored feed uses (1, -1) at 0° and (-1, 1) at 180°; otherwise (1, 1) at 0° and
    /// (-1, -1) at 180°. Other angles, such as 90°, leave the scale unchanged, but the angle is
    /// still recorded.
    /// </summary>
    private void SetupCameraRotationAngle()
    {
        Debug.Log("[QrScanWebcamTexture] SetupCameraRotationAngle");
        _lastVideoRotationAngle = _webcamTexture.videoRotationAngle;

        if (_webcamTexture.videoVerticallyMirrored)
        {
            Debug.Log("[QrScanWebcamTexture] video is Vertically Mirrored");

            Vector3 currentScale = _preview.transform.localScale;
            if (_webcamTexture.videoRotationAngle == 0)
            {
                currentScale.x = 1;
                currentScale.y = -1;
            }
            else if (_webcamTexture.videoRotationAngle == 180)
            {
                currentScale.x = -1;
                currentScale.y = 1;
            }

            _preview.transform.localScale = currentScale;
        }
        else
        {
            Debug.Log("[QrScanWebcamTexture] video is NOT Vertically Mirrored");
                
            Vector3 currentScale = _preview.transform.localScale;
            if (_webcamTexture.videoRotationAngle == 0)
            {
                currentScale.x = 1;
                currentScale.y = 1;
            }
            else if (_webcamTexture.videoRotationAngle == 180)
            {
                currentScale.x = -1;
                currentScale.y = -1;
            }

            _preview.transform.localScale = currentScale;
        }
    }

    private IEnumerator FinishSetup()
    {
        // Width and height are meaningful only once a frame has arrived, so the buffer is not
        // sized before then.
        yield return new WaitUntil((() => { return _webcamTexture.didUpdateThisFrame; }));
        SetupWebCamTexture();
        SetupCameraRotationAngle();

        StartCoroutine(ContinuousScan());
    }

    private void SetupWebCamTexture()
    {
        _webcamTextureHeight = _webcamTexture.height;
        _webcamTextureWidth = _webcamTexture.width;
        _webcamData = new Color32[_webcamTextureWidth * _webcamTextureHeight];
    }

    private IEnumerator ContinuousScan()
    {
        while (true)
        {
            // Waits half a second before each pass, so the first decode happens 0.5 s after setup.
            yield return new WaitForSeconds(.5f);
            CheckDeviceOrientation();
            ScanForCode();
        }
    }

    private void CheckDeviceOrientation()
    {
        if (_lastVideoRotationAngle != _webcamTexture.videoRotationAngle)
        {
            SetupCameraRotationAngle();
        }
    }

    private void ScanForCode()
    {
        // Fills the reused buffer and reinterprets the Color32 array as raw bytes, four per pixel,
        // matching the RGBA32 format given to the decoder; a 640×480 frame gives 1,228,800 bytes.
        var pixels = _webcamTexture.GetPixels32(_webcamData);
        var result = _barcodeReader.Decode(System.Runtime.InteropServices.MemoryMarshal.AsBytes<Color32>(pixels).ToArray(), _webcamTextureWidth, _webcamTextureHeight, RGBLuminanceSource.BitmapFormat.RGBA32);
        
        if (result != null)
        {
            // Stopping coroutines here ends ContinuousScan, so each code is reported once until
            // RestartScanning.
            StopAllCoroutines();
            
            Debug.Log("Code Scanned : " + result.Text);
            onCodeScanned.Invoke(result.Text);
        }
    }
    
    public void Destroy()
    {
        DestroyWebCam();
    }
    
    /// <summary>
    /// Clears the preview's texture and material texture before stopping the camera; the null check
    /// lets this run when no camera was created.
    /// </summary>
    private void DestroyWebCam()
    {
        Debug.Log("[QrScanWebcamTexture] DestroyWebCam");

        StopAllCoroutines();

        _preview.texture = null;
        _preview.material.mainTexture = null;

        if (_webcamTexture != null)
        {
            _webcamTexture.Stop();
        }

        _webcamTexture = null;
        _webcamData = null;
        _barcodeReader = null;
    }
}
