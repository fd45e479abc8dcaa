/// <summary>
/// A view drawing the puzzle part of a question (PuzzleGameView picks one by the question's render type).
/// The answer is taken by PuzzleGameView's answer buttons; the view only shows what the question asks about.
/// </summary>
public interface IQuestionView
{
	void Show(PuzzleQuestion question);
	void Hide();
}
