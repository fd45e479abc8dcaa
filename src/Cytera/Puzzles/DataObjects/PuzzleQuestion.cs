/*
 * Holds one puzzle question: its text, four answers, the correct answer index and an optional
 * image. The image helpers split fileName, where a name containing ':' marks an internal image.
 */
using UnityEngine;

public class PuzzleQuestion
{
    public int id;
    public int difficulty;
    public string question;
    public string data;

    public PuzzleAnswer[] answers;
    public int correctAnswer;

    public string puzzleType;

    public bool hasImage;
    public string fileName;

    public Sprite sprite;

    public PuzzleRenderType renderType;

    public string GetRemoteImageUrl()
    {
        // For example, puzzleType "Maths" and fileName "q1.png" give "Maths/q1.png".
        return string.Format("{0}/{1}", puzzleType, fileName);
    }

    public bool IsInternalImage()
    {
        return fileName.Contains(":");
    }

    public string GetInternalImageUrl()
    {
        // Returns the text after the first colon and up to any second one, so "a:b" gives "b".
        return fileName.Split(':')[1];
    }
    
}
public struct PuzzleAnswer
{
    public string answer;
    public int id;

    public PuzzleAnswer(string answer, int id)
    {
        this.answer = answer;
        this.id = id;
    }
}
