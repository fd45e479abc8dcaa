/*
 * Sorts questions into easy, medium and hard lists by difficulty and draws a random subset of each
 * for a round. AddQuestion fills the lists and Join merges another set into them.
 * GetRoundQuestions moves any shortfall in hard or medium questions onto the easy quota, shuffles
 * the lists in place and copies their first entries into a new object.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzzleQuestions
{
    public List<PuzzleQuestion> easyQuestions = new List<PuzzleQuestion>();
    public List<PuzzleQuestion> mediumQuestions = new List<PuzzleQuestion>();
    public List<PuzzleQuestion> hardQuestions = new List<PuzzleQuestion>();

    public void AddQuestion(PuzzleQuestion question)
    {
        // A difficulty other than 1, 2 or 3 drops the question without any error.
        switch(question.difficulty)
        {
            case 1: easyQuestions.Add(question);
            break;
            case 2: mediumQuestions.Add(question);
            break;
            case 3: hardQuestions.Add(question);
            break;
        }
    }

    public PuzzleQuestions GetRoundQuestions(int easyAmount, int mediumAmount, int hardAmount)
    {
        // Fills the quota with easy questions if not enough hard questions are available
        if(hardAmount > hardQuestions.Count)
        {
            // For example, asking for 2 easy and 3 hard when only 1 hard exists becomes 4 easy and
            // 1 hard.
            easyAmount += hardAmount - hardQuestions.Count;
            hardAmount = hardQuestions.Count;
        }

        // Fills the quota with easy questions if not enough medium questions are available
        if(mediumAmount > mediumQuestions.Count)
        {
            easyAmount += mediumAmount - mediumQuestions.Count;
            mediumAmount = mediumQuestions.Count;
        }

        // The shuffle reorders this object's own lists, not copies of them.
        Shuffle();

        PuzzleQuestions questions = new PuzzleQuestions()
        {
            easyQuestions = easyQuestions.GetRange(0, Mathf.Min(easyAmount, easyQuestions.Count)),
            mediumQuestions = mediumQuestions.GetRange(0, mediumAmount),
            hardQuestions = hardQuestions.GetRange(0, hardAmount)
        };
        
        return questions;
    }

    /// <summary>
    /// Builds a new list on each read, in easy, medium, hard order.
    /// </summary>
    public List<PuzzleQuestion> allQuestions
    {
        get
        {
            List<PuzzleQuestion> questions = new List<PuzzleQuestion>();

            questions.AddRange(easyQuestions);
            questions.AddRange(mediumQuestions);
            questions.AddRange(hardQuestions);

            return questions;
        }
    }

    public void Join(PuzzleQuestions questions)
    {
        easyQuestions.AddRange(questions.easyQuestions);
        mediumQuestions.AddRange(questions.mediumQuestions);
        hardQuestions.AddRange(questions.hardQuestions);
    }
    
    public void Shuffle()
    {
        ShuffleQuestions(easyQuestions);
        ShuffleQuestions(mediumQuestions);
        ShuffleQuestions(hardQuestions);
    }
    
    private void ShuffleQuestions(List<PuzzleQuestion> questions)
    {
        for (int i = 0; i < questions.Count; i++)
        {
            // Fisher–Yates shuffle: the integer Range excludes its upper bound, so j falls in [i,
            // Count-1] and each ordering is equally likely.
            int j = UnityEngine.Random.Range(i, questions.Count);
            PuzzleQuestion temp = questions[j];
            questions[j] = questions[i];
            questions[i] = temp;
        }
    }
}
