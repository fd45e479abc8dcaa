using System;
using PaintCraft.Canvas.Configs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PaintCraft.Controllers
{
    /// <summary>
    /// Turns the player's presses into lines drawn with LineConfig: a press that is not on the UI begins a line
    /// (onBeginLine), moving the pointer draws it on, letting go ends it (onEndLine). Where a screen point lands is
    /// the subclass's part.
    /// </summary>
    public abstract class InputController : MonoBehaviour
    {
        public CanvasController Canvas;
        public LineConfig LineConfig;

        Action _onBeginLine;
        Action _onEndLine;
        bool _isDrawing;

        public void InitCallBackFunctions(Action onBeginLine, Action onEndLine)
        {
            _onBeginLine = onBeginLine;
            _onEndLine = onEndLine;
        }

        protected virtual void Update()
        {
            if (!_isDrawing)
            {
                if (Input.GetMouseButtonDown(0) && !IsPointerOverUI())
                {
                    _isDrawing = true;
                    if (_onBeginLine != null)
                    {
                        _onBeginLine();
                    }
                    BeginLine(Input.mousePosition);
                }
            }
            else if (Input.GetMouseButton(0))
            {
                ContinueLine(Input.mousePosition);
            }
            else
            {
                FinishLine();
            }
        }

        bool IsPointerOverUI()
        {
            if (EventSystem.current == null)
            {
                return false;
            }
            if (Input.touchCount > 0)
            {
                return EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
            }
            return EventSystem.current.IsPointerOverGameObject();
        }

        void OnDisable()
        {
            if (_isDrawing)
            {
                FinishLine();
            }
        }

        void FinishLine()
        {
            _isDrawing = false;
            EndLine();
            if (_onEndLine != null)
            {
                _onEndLine();
            }
        }

        protected abstract void BeginLine(Vector2 screenPoint);

        protected abstract void ContinueLine(Vector2 screenPoint);

        protected abstract void EndLine();
    }
}
