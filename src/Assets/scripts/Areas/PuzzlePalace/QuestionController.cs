/*
 * Holds questions grouped by puzzle type and builds a round's easy, medium and hard queues. It
 * serves them one at a time and raises the difficulty after each five correct answers, up to the
 * hard level. A Generate method must run before GetNextQuestion, and Dispose releases the round's
 * downloaded images.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestionController
{
	private const int PROGRESS_REQUIRED_TO_INCREASE_DIFFICULTY = 5;

	Dictionary<string, PuzzleQuestions> _puzzles = new Dictionary<string, PuzzleQuestions>();
	int _currentDifficulty;
	int _difficultyProgress;
	List<PuzzleQuestion> _allQuestions;
	PuzzleQuestions _currentRoundsQuestions;

	public void AddQuestion(string puzzleType, PuzzleQuestion question)
	{
		if (!_puzzles.ContainsKey(puzzleType))
		{
			_puzzles.Add(puzzleType, new PuzzleQuestions());
		}
		_puzzles[puzzleType].AddQuestion(question);
	}

	public void GenerateQuestions(string puzzleType)
	{
		_currentDifficulty = 1;
		_difficultyProgress = 0;
		// Normal rounds request 15, 12 and 12 from one type. The daily set asks each non-excluded
		// type for 3, 2 and 2 and then shuffles the merged result.
		_currentRoundsQuestions = _puzzles[puzzleType].GetRoundQuestions(15, 12, 12);
		_allQuestions = _currentRoundsQuestions.allQuestions;
	}

	public void GenerateDailyChallengeQuestions(List<string> excludedDailyChallengePuzzles)
	{
		_currentDifficulty = 1;
		_difficultyProgress = 0;
		Dictionary<string, PuzzleQuestions>.Enumerator puzzles = _puzzles.GetEnumerator();
		_currentRoundsQuestions = new PuzzleQuestions();
		while (puzzles.MoveNext())
		{
			if (!excludedDailyChallengePuzzles.Contains(puzzles.Current.Key))
			{
				_currentRoundsQuestions.Join(puzzles.Current.Value.GetRoundQuestions(3, 2, 2));
            }
        }
		_currentRoundsQuestions.Shuffle();
		_allQuestions = _currentRoundsQuestions.allQuestions;
	}

	/// <summary>
	/// Only images not marked internal have their texture and sprite destroyed; every question's
	/// sprite reference is cleared either way.
	/// </summary>
	public void Dispose()
	{
		for (int i = 0; i < _allQuestions.Count; i++)
		{
			if (_allQuestions[i].hasImage && !_allQuestions[i].IsInternalImage())
            {
				GameObject.Destroy(_allQuestions[i].sprite.texture);
				GameObject.Destroy(_allQuestions[i].sprite);
			}
			_allQuestions[i].sprite = null;
		}
		_allQuestions.Clear();
	}

	/// <summary>
	/// Takes and removes the head of the queue for the current difficulty, so that queue must not
	/// be empty.
	/// </summary>
	public PuzzleQuestion GetNextQuestion(bool previousQuestionWasCorrect)
	{
		TryIncreaseDifficulty(previousQuestionWasCorrect);
		PuzzleQuestion nextQuestion;
		switch (_currentDifficulty)
		{
			case 2:
				nextQuestion = _currentRoundsQuestions.mediumQuestions[0];
				_currentRoundsQuestions.mediumQuestions.RemoveAt(0);
				break;
			case 3:
				nextQuestion = _currentRoundsQuestions.hardQuestions[0];
				_currentRoundsQuestions.hardQuestions.RemoveAt(0);
				break;
			default:
				nextQuestion = _currentRoundsQuestions.easyQuestions[0];
				_currentRoundsQuestions.easyQuestions.RemoveAt(0);
				break;
		}
		return nextQuestion;
	}

	public List<PuzzleQuestion> GetQuestions()
    {
		return _allQuestions;
    }

	/// <summary>
	/// Counts correct answers in total, not streaks. After the fifth correct answer progress
	/// reaches 5, difficulty moves from 1 to 2 and progress starts again from 0; at level 3,
	/// reaching 5 only resets the count. Unused questions from the easier level are appended behind
	/// the harder ones.
	/// </summary>
	void TryIncreaseDifficulty(bool previousQuestionWasCorrect)
	{
		if (previousQuestionWasCorrect)
		{
			_difficultyProgress++;
		}
		if (_difficultyProgress == PROGRESS_REQUIRED_TO_INCREASE_DIFFICULTY)
		{
			_difficultyProgress = 0;
			if (_currentDifficulty == 1)
			{
				_currentDifficulty = 2;
				_currentRoundsQuestions.mediumQuestions.AddRange(_currentRoundsQuestions.easyQuestions);

			} else if (_currentDifficulty == 2)
			{
				_currentDifficulty = 3;
				_currentRoundsQuestions.hardQuestions.AddRange(_currentRoundsQuestions.mediumQuestions);
			}
		}
	}
}
