using UnityEngine;

namespace PaintCraft.Canvas.Commands
{
    /// <summary>
    /// A line painted on the canvas: the canvas's pixels before it (BeforeCommand) and once it is drawn (AfterCommand),
    /// put back by Undo and Redo.
    /// </summary>
    public class LineCommand : ICanvasCommand
    {
        private readonly Texture2D _canvas;
        private Color[] _after;

        public Color[] Before { get; private set; }

        public LineCommand(Texture2D canvas)
        {
            _canvas = canvas;
        }

        public void BeforeCommand()
        {
            Before = _canvas.GetPixels();
        }

        public void AfterCommand()
        {
            _after = _canvas.GetPixels();
        }

        public void Undo()
        {
            Show(Before);
        }

        public void Redo()
        {
            Show(_after);
        }

        private void Show(Color[] pixels)
        {
            _canvas.SetPixels(pixels);
            _canvas.Apply();
        }
    }
}
