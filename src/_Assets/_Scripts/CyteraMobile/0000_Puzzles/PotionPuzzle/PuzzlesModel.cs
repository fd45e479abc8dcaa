/*
 * Parses the puzzle list from JSON and keeps the high scores. The constructor fills the static
 * id-to-name and name-to-unlock-level maps, which the static lookups read. It also builds the
 * playable puzzle names, leaving out the daily challenge and puzzle mix entries, and reads the
 * challenge exclusions. High scores load lazily from persistence on first use and are written back
 * in full after each new best.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using SimpleJSON;

public class PuzzlesModel
{
    /// <summary>
    /// DisablePuzzle replaces this array instead of editing it, so anyone holding the old array
    /// still sees the old names.
    /// </summary>
    public string[] puzzles { get; private set; }

    public readonly int dailyChallengeMultiplier = 3;
    public readonly List<string> excludedChallengePuzzles;

    private Dictionary<int, int> _highScores = null;

    private const char ENTRY_SEPERATOR = ',';
    private const char KEY_VALUE_SEPERATOR = '-';

    public const string DAILY_CHALLENGE_NAME = "DailyChallenge";
    public const string PUZZLE_MIX_NAME = "PuzzleMix";

    /// <summary>
    /// These are static and rebuilt by each constructor call, so the newest model's data replaces
    /// any earlier one's.
    /// </summary>
    private static Dictionary<int, string> _puzzleIDs;
    private static Dictionary<string, int> _puzzleMonstarsLevelsUnlocked;

    public PuzzlesModel(string puzzlesJSONRaw)
    {
        var puzzlesJSON = JSON.Parse(puzzlesJSONRaw);
        var puzzlesArray = puzzlesJSON["puzzles"].AsArray;
        var excludedPuzzleNames = puzzlesJSON["excluded-from-challenge"].AsArray;
        // The default of 3 is only a field initializer, and this line always overwrites it.
        dailyChallengeMultiplier = puzzlesJSON["daily-challenge-multiplier"].AsInt;
        _puzzleIDs = new Dictionary<int, string>();
        _puzzleMonstarsLevelsUnlocked = new Dictionary<string, int>();
        puzzles = ParsePuzzleNames(puzzlesArray);
        excludedChallengePuzzles = ParseExcludedPuzzles(excludedPuzzleNames);
    }

    public static int GetPuzzleID(string name)
    {
        foreach(KeyValuePair<int, string> entry in _puzzleIDs)
        {
            if(entry.Value == name)
            {
                return entry.Key;
            }
        }

        // Returns -1 when no puzzle has that name. The search is linear over all ids.
        return -1;
    }

    public static string GetPuzzleName(int id)
    {
        // Throws KeyNotFoundException for an unknown id. GetPuzzleMonstarsUnlockLevel does the
        // same for an unknown name.
        return _puzzleIDs[id];
    }

    public static int GetPuzzleMonstarsUnlockLevel(string name)
    {
        return _puzzleMonstarsLevelsUnlocked[name];
    }

    /// <summary>
    /// Stores the new score if it is higher than the previous high score.
    /// </summary>
    /// <param name="puzzleID">ID of the puzzle to store the high score for.</param>
    /// <param name="score">New score to be stored.</param>
    /// <returns>True if the score is a new non-zero high score. </returns>
    public bool AddHighScore(int puzzleID, int score)
    {
        if(_highScores == null)
        {
            LoadHighScores();
        }

        bool isNewHighScore = false;

        // The score is stored when the puzzle has none yet, even if that score is 0. It does not
        // count as a high score unless it is non-zero, so a first score of 0 is saved but returns
        // false.
        if(!_highScores.ContainsKey(puzzleID) || _highScores[puzzleID] < score)
        {
            _highScores[puzzleID] = score;
            SaveHighScores();
            isNewHighScore = score != 0;
        }
        
        return isNewHighScore;
    }

    public int GetHighScore(int puzzleID)
    {
        if(_highScores == null)
        {
            LoadHighScores();
        }
        
        int highScore = 0;
        // TryGetValue sets highScore to 0 when no score exists, so unknown puzzles report 0.
        _highScores.TryGetValue(puzzleID, out highScore);

        return highScore;
    }

    public void DisablePuzzle(string puzzleName)
    {
        var puzzlesList = new List<string>(puzzles);
        puzzlesList.Remove(puzzleName);

        puzzles = puzzlesList.ToArray();
    }

    private string[] ParsePuzzleNames(JSONArray puzzlesArray)
    {
        var names = new List<string>();
        for(int i = 0; i < puzzlesArray.Count; i++)
        {
            var name = puzzlesArray[i]["name"].Value;
            var id = puzzlesArray[i]["id"].AsInt;
            var unlockMonstarLevel = puzzlesArray[i]["MonstarUnlock"].AsInt;

            // The daily challenge and puzzle mix are left out of the playable names but still get
            // ids and unlock levels below.
            if(name != DAILY_CHALLENGE_NAME && name != PUZZLE_MIX_NAME)
            {
                names.Add(name);
            }

            // Dictionary.Add throws on a repeated id or name, which stops the constructor.
            _puzzleIDs.Add(id, name);
            _puzzleMonstarsLevelsUnlocked.Add(name, unlockMonstarLevel);
        }

        return names.ToArray();
    }
    
    private List<string> ParseExcludedPuzzles(JSONArray excludedPuzzleNames)
    {
        var names =  new List<string>();
        for(int i = 0; i < excludedPuzzleNames.Count; i ++)
        {
            names.Add(excludedPuzzleNames[i]);
        }

        return names;
    }

    private void LoadHighScores()
    {
        _highScores = new Dictionary<int, int>();

        // The stored format is "id-score,id-score". For example, "3-120,7-45" loads {3:120, 7:45}.
        // Empty entries are skipped.
        string[] record = PersistanceSystem.GetValueFor(PersistanceKey.PUZZLE_PALACE_SCORES).Split(ENTRY_SEPERATOR);

        for(int i = 0; i < record.Length; i++)
        {
            if(!string.IsNullOrEmpty(record[i]))
            {
                string[] keyValue = record[i].Split(KEY_VALUE_SEPERATOR);
                _highScores.Add(int.Parse(keyValue[0]), int.Parse(keyValue[1]));
            }
        }
    }

    private void SaveHighScores()
    {
        Dictionary<int, int>.Enumerator scoreEnum = _highScores.GetEnumerator();

        StringBuilder data = new StringBuilder();
        while(scoreEnum.MoveNext())
        {
            data.Append(string.Format("{0}{1}{2}{3}", scoreEnum.Current.Key, KEY_VALUE_SEPERATOR, scoreEnum.Current.Value, ENTRY_SEPERATOR));
        }

        // Removes the trailing comma. The dictionary always holds at least one entry at this
        // point, because this only runs after a score has been stored.
        data.Remove(data.Length - 1, 1);
        PersistanceSystem.PersistData(PersistanceKey.PUZZLE_PALACE_SCORES, data.ToString());
    }
}
