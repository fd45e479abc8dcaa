/*
 * Runs the puzzle minigame area. Setup loads the puzzle config, the moshling bundle and the icons.
 * The menu then starts either a daily challenge or a single puzzle type, and both fill the shared
 * QuestionController before the loading view calls OnRoundReady. A round is a 60-second countdown
 * driven by UpdateArea; each answer changes the score or the time, plays the result animation and
 * asks for the next question, passing on whether it was right so difficulty can rise. Running out
 * of time, or pressing back, ends the round and records scores and rewards, and the results view
 * then returns to the menu or replays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PuzzlePalaceController : AbstractMinigameInterface
{
	private QuestionController _questionController = new QuestionController();

	[SerializeField]
	public PuzzleMenuView _menuView;
	[SerializeField]
	private GameObject _iceSlab;
	public PuzzleGameView _gameView;
	public PuzzleResultsView _resultsView;
	public PuzzlePalaceLoadingView _loadingView;
	public PuzzleMoshlingView _moshlingView;

	[SerializeField]
	private Button _pauseButton;
	[SerializeField]
	private Button _backButton;

	[SerializeField]
	private AudioClip _menuBGM;
	[SerializeField]
	private AudioClip[] _questionVOArray;

	public AudioClip _bgm;
	public AudioClip _correct;
	public AudioClip _wrong;
	public AudioClip _click;
	public AudioClip _complete;
	public AudioClip _beep;
	private PuzzlesModel _puzzlesModel;
	private Dictionary<string, AudioClip> _questionVO;

	private PuzzleQuestion _currentQuestion;
	private int _currentPuzzleID;
	private int _currentScore;
	private int _questionCounter = 0;
	
	/// <summary>
	/// Round length in seconds; each wrong answer takes 5 off the remaining time.
	/// </summary>
	private float _totalTime = 60f;
	private float _timeRemaining;

	private bool _gameActive = false;
	private bool _dailyChallenge;
	/// <summary>
	/// Controls the spoken instructions outside daily challenges. It is cleared on the first
	/// question and never set back in this class.
	/// </summary>
	private bool _firstQuestion = true;

	// Download of Puzzle Round Icons:
	private PuzzleIconDownloader _puzzleIconDownloader;

	// PUBLIC METHODS:
	public override void SetupStandaloneParams() {
		PersistanceSystem.Init("puzzle-palace-standalone");
		PersistanceSystem.LoadAllData();
		LocalizationManager.Initialise();
		_gameModel = new GameModel();
		_gameModel.MoshlingLibrary.UnlockNewMoshling(87, _gameModel, true);
	}
	/// <summary>
	/// The puzzle model is built from config text before the tasks that use it. The icon downloader
	/// is kept for the menu's icon dictionary and for disposal.
	/// </summary>
	public override void SetupArea() {
		_puzzlesModel = new PuzzlesModel(AssetBundleLibrary.Instance.GetConfigText("puzzle-palace-puzzles"));

		AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING, _gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo.filename)));
		LoadVOIntoDictionary();
		AddSetupTask(new PuzzleConfigDownloader(_puzzlesModel, _questionController));
		AddSetupTask(_puzzleIconDownloader = new PuzzleIconDownloader(_puzzlesModel.puzzles));
		base.SetupArea();
	}

	public override void HandleLoadComplete()
	{
		_moshlingView.Setup(_gameModel.MoshlingLibrary.favouriteMoshling);
		SetupMainMenu();
		EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _menuBGM, 0.4f));
	}

	public override void StartArea()
	{
		_pauseButton.onClick.AddListener(OnPausePressed);
		_backButton.onClick.AddListener(OnBackPressed);
		BackButtonManager.Instance.AddReceiver(OnPausePressed);
		ShowPauseButton();
	}

	public override void DisposeArea()
	{
		_pauseButton.onClick.RemoveAllListeners();
		_backButton.onClick.RemoveAllListeners();
		BackButtonManager.Instance.RemoveReceiver(OnPausePressed);

		base.DisposeArea();

		_puzzleIconDownloader.Dispose();

		Destroy(gameObject);
	}

	/// <summary>
	/// The zero check runs before the decrement, so the round ends on the frame after time reaches
	/// zero. A wrong answer can push the time below zero, and the same check catches that.
	/// </summary>
	public override void UpdateArea()
	{
		if (_gameActive)
		{
			if (_timeRemaining <= 0f)
			{
				OnTimeUp();
				return;
			}
			_timeRemaining -= Time.deltaTime;
			_gameView.UpdateTimer(_timeRemaining / _totalTime);
		}
	}

	// PRIVATE METHODS:
	void LoadVOIntoDictionary()
	{
		// Clips are keyed by asset name so PlayAudioInstructions can find them from the question
		// text; Dictionary.Add throws if two clips share a name.
		_questionVO = new Dictionary<string, AudioClip>();
		foreach (AudioClip clip in _questionVOArray)
		{
			_questionVO.Add(clip.name, clip);
		}
		_questionVOArray = null;
	}

	void SetupMainMenu()
	{
		_menuView.Setup(LoadDailyChallenge, LoadRound, _puzzlesModel, _puzzleIconDownloader.iconDictionary, _gameModel.MonstarModel);
		_menuView.Show();
		_moshlingView.SetActive(false);
		_iceSlab.SetActive(false);
	}

	/// <summary>
	/// Daily challenges draw from every puzzle type not excluded in the config, and the results
	/// later apply the daily multiplier.
	/// </summary>
	void LoadDailyChallenge()
	{
		HidePauseAndBackButton();

		_dailyChallenge = true;
		_currentPuzzleID = PuzzlesModel.GetPuzzleID("DailyChallenge");
		_menuView.Hide();
		_moshlingView.SetActive(true);
		_iceSlab.SetActive(true);
		GenerateCompilationPuzzles();
		_loadingView.Load(_questionController, OnRoundReady, "DailyChallenge");
		FirePuzzleStartAnalytic("DailyChallenge");
	}

	/// <summary>
	/// Players below the puzzle's unlock level get the lock popup instead of a round. "PuzzleMix"
	/// uses the mixed question set but is scored as a normal puzzle.
	/// </summary>
	void LoadRound(string lessonType)
	{

		int monstarsLockLevel = PuzzlesModel.GetPuzzleMonstarsUnlockLevel(lessonType);

		if (_gameModel.MonstarModel.monstarsLevel >= monstarsLockLevel)
		{
			HidePauseAndBackButton();

			_dailyChallenge = false;
			FirePuzzleStartAnalytic(lessonType);
			_currentPuzzleID = PuzzlesModel.GetPuzzleID(lessonType);
			_menuView.Hide();
			_moshlingView.SetActive(true);
			_iceSlab.SetActive(true);
			if (lessonType == "PuzzleMix")
			{
				GenerateCompilationPuzzles();
			}
			else
			{
				_questionController.GenerateQuestions(lessonType);
            }
			_loadingView.Load(_questionController, OnRoundReady, lessonType);
		}
		else
		{
			EventManager.Instance.TriggerEvent(new ShowMonstarLockPopupEvent(monstarsLockLevel, "PuzzlePalace"));
		}
	}

	void GenerateCompilationPuzzles()
	{
		List<string> excludedDailyChallengePuzzles = new List<string>();
		excludedDailyChallengePuzzles.AddRange(_puzzlesModel.excludedChallengePuzzles);
		_questionController.GenerateDailyChallengeQuestions(excludedDailyChallengePuzzles);
	}

	void FirePuzzleStartAnalytic(string puzzleName)
    {
		EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.puzzlePalaceStart, new Dictionary<string, object>
		{
			{"puzzle-name", puzzleName}
		}));
    }

	private void OnRoundReady()
	{
		_loadingView.Hide();
		PlaySFX(_click);
		EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _menuBGM, 0.3f));
		StartRound();
	}

	void StartRound()
	{
		ShowBackButton();
		EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _bgm, 0.2f));
		_currentScore = 0;
		_questionCounter = 0;
		_timeRemaining = _totalTime;
		_gameActive = true;
		_gameView.Show(OnAnswerChosen);
		DisplayNextQuestion(false);
	}

	/// <summary>
	/// Called with false at round start, so the first question never counts toward difficulty.
	/// </summary>
	public void DisplayNextQuestion(bool previousResult)
	{
		_currentQuestion = _questionController.GetNextQuestion(previousResult);
		_questionCounter++;
		_gameView.DisplayNewQuestion(_currentScore, _currentQuestion);
		if (_dailyChallenge || _firstQuestion)
		{
			_firstQuestion = false;
			PlayAudioInstructions();
		}
	}

	void PlayAudioInstructions()
	{
		// The key is the question text before the first '?'. For "Which is bigger? 3 or 5" the
		// lookup is "Which is bigger"; text with no '?' is used whole, and a key with no clip
		// plays nothing.
		string questionInstructionsKeyName = _currentQuestion.question.Split('?')[0];
		Debug.Log(questionInstructionsKeyName);
		if (_questionVO.ContainsKey(questionInstructionsKeyName))
		{
			EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, _questionVO[questionInstructionsKeyName]));
		}
	}

	/// <summary>
	/// A correct answer scores one point; a wrong one costs five seconds and plays a groan. The
	/// next question is requested only after the result animation finishes, and its correctness
	/// flag feeds the difficulty ramp.
	/// </summary>
	void OnAnswerChosen(int chosenAnswerID)
	{
		bool correct = chosenAnswerID == _currentQuestion.correctAnswer;
		if (correct)
		{
			UpdateScore(1);
		}
		else
		{
			_timeRemaining -= 5f;
			EventManager.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Groan));
		}

		PlaySFX(correct ? _correct : _wrong);
		_gameView.PlayResultAnimation(chosenAnswerID, _currentQuestion.correctAnswer, delegate
		{
			DisplayNextQuestion(correct);
		});
	}
	
	void UpdateScore(int pointsGained)
	{
		_currentScore += pointsGained;
	}

	void OnTimeUp()
	{
		_gameActive = false;
		_gameView.Hide();
		EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _menuBGM, 0.1f));
		this.PlaySFX(_complete);
		ShowResults();
	}

	void ShowResults()
	{
		// AddHighScore reports whether this score beat the stored best for the puzzle. That flag
		// drives the cheer and the results display.
		bool isHighScore = _puzzlesModel.AddHighScore(_currentPuzzleID, _currentScore);
		AwardRox();

		// Mirrors AwardRox: the score, multiplied for daily challenges, so 8 points with a
		// multiplier of 3 shows 24.
		int signalAmount = _currentScore;
		string eventParam;
		if (_dailyChallenge)
		{
			signalAmount *= _puzzlesModel.dailyChallengeMultiplier;
			// Stores the server date as the completed-challenge marker.
			PersistanceSystem.PersistData(PersistanceKey.CompletedDailyChallenge, DateTimeController.ServerTime.Date.ToShortDateString());
			eventParam = "DailyChallenge";
			_gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.DAILY_CHALLENGE, 1);
		}
		else
		{
			eventParam = PuzzlesModel.GetPuzzleName(_currentPuzzleID);
			// Non-daily rounds raise happiness only for a score of 10 or more.
			if (_currentScore >= 10)
			{
				_gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.PUZZLE_SCORE, 2);
			}
		}

		if (_dailyChallenge || isHighScore)
		{
			EventManager.Instance.TriggerEvent(new MoshlingAudioEvent(MoshlingAudioClipEnum.Cheer));
		}

		EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.puzzlePalaceComplete, new Dictionary<string, object>
		{
			{"puzzle-name", eventParam},
			{"score", _currentScore},
		}, _currentScore));

		HidePauseAndBackButton();
		_resultsView.Show(_currentScore, signalAmount, _puzzlesModel.GetHighScore(_currentPuzzleID), isHighScore, _currentPuzzleID != 0, ReturnToMenu, ReplayLevel);
	}

	void AwardRox()
    {
		// A score of zero sends no award event at all.
		int roxAmount = _currentScore;
		if (roxAmount > 0)
		{
			if (_dailyChallenge)
			{
				roxAmount *= _puzzlesModel.dailyChallengeMultiplier;
			}

			EventManager.Instance.TriggerEvent(new AwardRoxEvent(roxAmount, "PuzzlePalaceMG", true, true, delegate { }));
		}
	}

	/// <summary>
	/// Frees the round's question images before leaving. A finished daily challenge reloads the
	/// whole PuzzlePalace area through an event instead of showing the menu.
	/// </summary>
	void ReturnToMenu()
	{
		Debug.Log("[PuzzlePalaceController] ReturnToMenu");
		_resultsView.Hide();
		ShowPauseButton();
		_questionController.Dispose();
		Resources.UnloadUnusedAssets();
		_moshlingView.SetActive(false);
		_iceSlab.SetActive(false);
		if (_dailyChallenge)
		{
			Debug.Log("[PuzzlePalaceController] ReturnToMenu _dailyChallenge");
			EventManager.Instance.TriggerEvent(new LoadPlayAreaEvent("PuzzlePalace", null));
		}
		else
		{
			_menuView.Show();
			EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _menuBGM, 0.4f));
		}
	}

	void ReplayLevel()
	{
		_resultsView.Hide();
		ShowBackButton();
		_questionController.Dispose();
		Resources.UnloadUnusedAssets();
		// Reloads by puzzle name, so LoadRound rebuilds the questions and checks the unlock level
		// again.
		LoadRound(PuzzlesModel.GetPuzzleName(_currentPuzzleID));
	}

	private void PlaySFX(AudioClip audioClip)
	{
		EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip));
	}

	private void PlayVO(AudioClip audioClip)
	{
		EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, audioClip));
	}

	private void ShowBackButton()
	{
		_pauseButton.gameObject.SetActive(false);
		_backButton.gameObject.SetActive(true);
	}

	private void ShowPauseButton()
	{
		_pauseButton.gameObject.SetActive(true);
		_backButton.gameObject.SetActive(false);
	}

	private void HidePauseAndBackButton()
	{
		_pauseButton.gameObject.SetActive(false);
		_backButton.gameObject.SetActive(false);
	}

	private void OnPausePressed()
	{
		ShowSettings();
	}

	/// <summary>
	/// OnTimeUp scores and rewards the round and opens the results, which ReturnToMenu then closes
	/// straight away.
	/// </summary>
	private void OnBackPressed()
    {
		//Complete the current level and goto menu
		OnTimeUp();
		ReturnToMenu();
	}
}
