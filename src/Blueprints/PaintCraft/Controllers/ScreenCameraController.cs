using UnityEngine;

namespace PaintCraft.Controllers
{
    /// <summary>
    /// Input through the camera that looks at the canvas: a screen point lands on the canvas where Camera shows it
    /// (CameraSize fits the camera to the screen). With a brush that MovesCamera a drag pans the view and a pinch of
    /// two fingers zooms it.
    /// </summary>
    public class ScreenCameraController : InputController
    {
        public Camera Camera;
        public CameraSize CameraSize = new CameraSize();

        Vector2 _lastScreenPoint;
        bool _isPanning;

        void Start()
        {
            CameraSize.Init(Camera, Canvas);
            CameraSize.ResetSize();
        }

        protected override void Update()
        {
            if (LineConfig.Brush.MovesCamera && Input.touchCount >= 2)
            {
                Pinch(Input.GetTouch(0), Input.GetTouch(1));
                return;
            }
            base.Update();
        }

        void Pinch(Touch first, Touch second)
        {
            float apart = Vector2.Distance(first.position, second.position);
            float apartBefore = Vector2.Distance(first.position - first.deltaPosition, second.position - second.deltaPosition);
            if (apart > 0f && apartBefore > 0f)
            {
                CameraSize.SetSize(Camera.orthographicSize * apartBefore / apart);
            }
        }

        protected override void BeginLine(Vector2 screenPoint)
        {
            _lastScreenPoint = screenPoint;
            _isPanning = LineConfig.Brush.MovesCamera;
            if (!_isPanning)
            {
                Canvas.BeginLine(LineConfig, ToCanvasPoint(screenPoint));
            }
        }

        protected override void ContinueLine(Vector2 screenPoint)
        {
            if (_isPanning)
            {
                CameraSize.Pan(screenPoint - _lastScreenPoint);
            }
            else
            {
                Canvas.ContinueLine(ToCanvasPoint(screenPoint));
            }
            _lastScreenPoint = screenPoint;
        }

        protected override void EndLine()
        {
            if (!_isPanning)
            {
                Canvas.EndLine();
            }
        }

        Vector2 ToCanvasPoint(Vector2 screenPoint)
        {
            return Canvas.WorldToCanvasPoint(Camera.ScreenToWorldPoint(screenPoint));
        }
    }
}
