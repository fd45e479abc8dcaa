using System.Collections.Generic;
using UnityEngine;

namespace PaintCraft.Canvas
{
    /// <summary>
    /// The canvas's commands, undone and redone in turn; a new command forgets the ones undone. Each command keeps the
    /// canvas before and after it, so the manager keeps as many as MemoryPixels allows for the canvas size it was last
    /// set up for (Reinit, which also forgets them all), dropping the oldest.
    /// </summary>
    public class UndoManager
    {
        private readonly int _memoryPixels;
        private readonly List<ICanvasCommand> _done = new List<ICanvasCommand>();
        private readonly List<ICanvasCommand> _undone = new List<ICanvasCommand>();
        private int _maxSteps = 1;

        public UndoManager(int memoryPixels)
        {
            _memoryPixels = memoryPixels;
        }

        public void Reinit(Vector2 canvasSize)
        {
            _done.Clear();
            _undone.Clear();
            int pixelsPerStep = 2 * Mathf.Max(1, (int)canvasSize.x * (int)canvasSize.y);
            _maxSteps = Mathf.Max(1, _memoryPixels / pixelsPerStep);
        }

        public void AddCommand(ICanvasCommand command)
        {
            _undone.Clear();
            _done.Add(command);
            if (_done.Count > _maxSteps)
            {
                _done.RemoveAt(0);
            }
        }

        public bool HasUndo()
        {
            return _done.Count > 0;
        }

        public bool HasRedo()
        {
            return _undone.Count > 0;
        }

        public void Undo()
        {
            if (HasUndo())
            {
                ICanvasCommand command = _done[_done.Count - 1];
                _done.RemoveAt(_done.Count - 1);
                command.Undo();
                _undone.Add(command);
            }
        }

        public void Redo()
        {
            if (HasRedo())
            {
                ICanvasCommand command = _undone[_undone.Count - 1];
                _undone.RemoveAt(_undone.Count - 1);
                command.Redo();
                _done.Add(command);
            }
        }
    }
}
