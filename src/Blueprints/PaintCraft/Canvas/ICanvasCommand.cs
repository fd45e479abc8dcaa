/*
 * A canvas step that can be taken back: BeforeCommand and AfterCommand bracket the change, and
 * Undo and Redo move between the two states.
 */
namespace PaintCraft.Canvas
{
    public interface ICanvasCommand
    {
        void BeforeCommand();

        void AfterCommand();

        void Undo();

        void Redo();
    }
}
