using System;
using UnityEngine;

namespace PaintCraft.Controllers
{
    /// <summary>
    /// The size of the camera on the canvas: ResetSize fits the whole canvas, centred, within the screen less
    /// ViewPortOffset (the part the UI covers); from there the view zooms in up to MaxZoom times and pans. The resize
    /// callback hears each new orthographic size.
    /// </summary>
    [Serializable]
    public class CameraSize
    {
        public RectOffset ViewPortOffset = new RectOffset();
        public float MaxZoom = 4f;

        Camera _camera;
        CanvasController _canvas;
        float _fitSize;
        Action<float> _onCameraResize;

        public void Init(Camera camera, CanvasController canvas)
        {
            _camera = camera;
            _canvas = canvas;
        }

        public void SetOnCameraResizeCallback(Action<float> onCameraResize)
        {
            _onCameraResize = onCameraResize;
        }

        public void ResetSize()
        {
            Vector2 canvasSize = _canvas.RenderTextureSize;
            float viewWidth = Mathf.Max(1, Screen.width - ViewPortOffset.left - ViewPortOffset.right);
            float viewHeight = Mathf.Max(1, Screen.height - ViewPortOffset.top - ViewPortOffset.bottom);
            float pixelsPerUnit = Mathf.Min(viewWidth / canvasSize.x, viewHeight / canvasSize.y);
            _fitSize = Screen.height / (2f * pixelsPerUnit);

            Vector2 viewCentre = new Vector2(ViewPortOffset.left + viewWidth / 2f, ViewPortOffset.bottom + viewHeight / 2f);
            Vector3 canvasCentre = _canvas.transform.position;
            _camera.transform.position = new Vector3(
                canvasCentre.x - (viewCentre.x - Screen.width / 2f) / pixelsPerUnit,
                canvasCentre.y - (viewCentre.y - Screen.height / 2f) / pixelsPerUnit,
                _camera.transform.position.z);
            Resize(_fitSize);
        }

        public void SetSize(float size)
        {
            Resize(Mathf.Clamp(size, _fitSize / MaxZoom, _fitSize));
        }

        public void Pan(Vector2 screenDelta)
        {
            float unitsPerPixel = 2f * _camera.orthographicSize / Screen.height;
            _camera.transform.position -= new Vector3(screenDelta.x, screenDelta.y, 0f) * unitsPerPixel;
        }

        void Resize(float size)
        {
            _camera.orthographicSize = size;
            if (_onCameraResize != null)
            {
                _onCameraResize(size);
            }
        }
    }
}
