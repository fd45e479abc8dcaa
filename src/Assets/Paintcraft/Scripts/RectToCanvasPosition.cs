/*
 * Keeps the drawing camera's viewport matched to this UI rectangle. Whenever the RectTransform
 * reports a change, its world corners are scaled by the parent CanvasScaler factor. They are then
 * turned into left, bottom, right and top pixel offsets from the screen edges, and the camera size
 * is reinitialised and reset.
 */
using UnityEngine;
using UnityEngine.UI;
using PaintCraft.Controllers;

[RequireComponent(typeof(RectTransform))]
public class RectToCanvasPosition : MonoBehaviour
{
    public ScreenCameraController ScreenCameraController;
    private RectTransform _rt;
    private CanvasScaler _cs;

    private void Awake()
    {
        _rt = GetComponent<RectTransform>();
        // Makes the first Update compute the offsets even if nothing has moved.
        _rt.hasChanged = true;
        _cs = GetComponentInParent<CanvasScaler>();
    }

    // Update is called once per frame
    private void Update()
    {
        if (_rt.hasChanged)
        {
            _rt.hasChanged = false;
            Vector3[] coords = GetScreenRect(_rt);

            // Corner 0 is bottom-left and corner 2 is top-right: a top-right x of 900 on a
            // 1024-wide screen gives a right offset of 124.
            ScreenCameraController.CameraSize.ViewPortOffset.left = (int)coords[0].x;
            ScreenCameraController.CameraSize.ViewPortOffset.bottom = (int)coords[0].y;
            ScreenCameraController.CameraSize.ViewPortOffset.right = UnityEngine.Screen.width - (int)coords[2].x;
            ScreenCameraController.CameraSize.ViewPortOffset.top = UnityEngine.Screen.height - (int)coords[2].y;

            ScreenCameraController.CameraSize.Init(ScreenCameraController.Camera, ScreenCameraController.Canvas);
            ScreenCameraController.CameraSize.ResetSize();
        }
    }

    public Vector3[] GetScreenRect(RectTransform rectTransform)
    {
        // Get the 4 rect corners
        Vector3[] coords = new Vector3[4];
        rectTransform.GetWorldCorners(coords);

        // Scaled corners - The rect scaled as it's drawn
        if (_cs != null)
        {
            // Multiplies each world corner by the canvas scale factor; without a CanvasScaler the
            // corners are returned unscaled.
            for (int i = 0; i < 4; ++i)
            {
                coords[i] *= _cs.scaleFactor;
            }
        }

        return coords;
    }
}
