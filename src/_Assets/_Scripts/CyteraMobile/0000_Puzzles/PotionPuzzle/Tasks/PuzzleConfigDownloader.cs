/*
 * Loads each puzzle's JSON config from the asset bundle library and feeds its questions to the
 * QuestionController, as a task with progress. RunTask walks the names in order by recursion,
 * counting files. It calls onComplete after the last file. A config that is missing or fails to
 * parse is logged, and its puzzle is disabled in the PuzzlesModel instead of stopping the loop.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class PuzzleConfigDownloader : ITask
{
    private QuestionController _questionController;
    private PuzzlesModel _puzzlesModel;
    /// <summary>
    /// This is captured once. DisablePuzzle swaps in a new array on the model, so this one keeps
    /// its length and the loop still visits every original name.
    /// </summary>
    private string[] _puzzles;
    private int _filesLoaded;
    private Action _onComplete;

    public PuzzleConfigDownloader(PuzzlesModel puzzlesModel, QuestionController questionController)
    {
        _questionController = questionController;
        _puzzlesModel = puzzlesModel;
        _puzzles = puzzlesModel.puzzles;
        _filesLoaded = 0;
    }

    public void RunTask(Action onComplete)
    {
        _onComplete = onComplete;
        LoadPuzzleFile();
    }

    public float GetTaskProgress()
    {
        // For example, 3 of 12 files parsed gives 0.25.
        return (float)_filesLoaded / (float)_puzzles.Length;
    }

    private void LoadPuzzleFile()
    {
        ParsePuzzleFile(_puzzles[_filesLoaded], Singleton<AssetBundleLibrary>.Instance.GetConfigText(_puzzles[_filesLoaded]));
        _filesLoaded++;

        if(_filesLoaded == _puzzles.Length)
        {
            _onComplete();    
        }
        else
        {
            // Each file adds one recursion level, so the call depth grows with the number of
            // puzzles.
            LoadPuzzleFile();
        }
    }

    private void ParsePuzzleFile(string puzzleName, string puzzleData)
    {
        try
        {
            if(puzzleData != null)
            {
                JSONNode puzzleJSON = JSON.Parse(puzzleData);
                PuzzleRenderType renderType = GetRenderType(puzzleJSON["renderType"].Value);

                JSONArray questionArray = puzzleJSON["questions"].AsArray;

                for(int i = 0; i < questionArray.Count; i++)
                {
                    JSONNode questionJSON = questionArray[i];

                    PuzzleQuestion question = new PuzzleQuestion();
                    // The id is the question's index within its own file, so ids repeat across
                    // puzzles.
                    question.id = i;
                    question.difficulty = questionJSON["difficulty"].AsInt;

                    // The image and data fields stay unset when their keys are absent, so hasImage
                    // stays false.
                    if(questionJSON["image"] != null)
                    {
                        question.fileName = questionJSON["image"].Value;
                        question.hasImage = true;   
                    }

                    if(questionJSON["data"] != null)
                    {
                        question.data = questionJSON["data"].Value;
                    }

                    question.puzzleType = puzzleName;
                    question.renderType = renderType;
                    question.question = questionJSON["question"].Value;
                    question.answers = ParseAnswers(questionJSON["answers"].AsArray);
                    question.correctAnswer = questionJSON["answer"].AsInt;

                    _questionController.AddQuestion(puzzleName, question);
                }
            }
            else 
            {
                // A null config takes the same path as a parse failure: it is logged and the
                // puzzle is disabled.
                throw new Exception("Puzzle Config is empty");
            }
        }
        catch(Exception e)
        {
            Debug.LogErrorFormat("Could not load Puzzle config {0} beacause : {1}", puzzleName, e.Message);
            _puzzlesModel.DisablePuzzle(puzzleName);
        }
        
    }

    private PuzzleRenderType GetRenderType(string renderTypeString)
    {
        // Any name that is not a PuzzleRenderType member, including an empty one, falls back to
        // IMAGE.
        PuzzleRenderType renderType = PuzzleRenderType.IMAGE;

        if(Enum.IsDefined(typeof(PuzzleRenderType), renderTypeString))
        {
            renderType = (PuzzleRenderType)Enum.Parse(typeof(PuzzleRenderType), renderTypeString);
        }

        return renderType;
    }

    private PuzzleAnswer[] ParseAnswers(JSONArray answersJSON)
    {
        // Reads exactly four answers, and each answer's id is its position, 0 to 3, which matches
        // the index held in correctAnswer.
        return new PuzzleAnswer[] { new PuzzleAnswer(answersJSON[0].Value, 0),
                                    new PuzzleAnswer(answersJSON[1].Value, 1),
                                    new PuzzleAnswer(answersJSON[2].Value, 2),
                                    new PuzzleAnswer(answersJSON[3].Value, 3) };
    }
}
