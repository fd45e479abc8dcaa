// Puzzle palace (job 37). PuzzlePalaceController needs the Game scene's AbstractMinigameInterface and ITask (issue 4);
// until they land, these tests drive the palace's views and models as the controller does, in a PuzzlePalace scene
// built from the game's own components, by taps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class PuzzlePalaceTests
{
    public PuzzlePalaceTests()
    {
        GameHost.FreshStart();
        Engine.RegisterScene("PuzzlePalace", BuildScene);
    }

    [Fact]
    public void MenuOffersTheShippedPuzzlesAndATapChoosesOne()
    {
        GameHost.BootstrapBehindTheLicence();
        SceneManager.LoadScene("PuzzlePalace");
        PuzzlesModel model = new PuzzlesModel(Singleton<AssetBundleLibrary>.Instance.GetConfigText("puzzle-palace-puzzles"));
        PuzzleMenuView menu = Find<PuzzleMenuView>();
        LessonButtonView daily = Field<LessonButtonView>(menu, "_dailyChallengeButton");
        LessonButtonView[] lessons = Field<LessonButtonView[]>(menu, "_lessonButtons");
        string chosen = null;
        bool dailyChosen = false;

        menu.Setup(() => dailyChosen = true, puzzle => chosen = puzzle, model, new Dictionary<string, Sprite>(), new MonstarModel(0));

        Assert.Equal("DAILY CHALLENGE", Field<Text>(daily, "_titleLabel").text);
        Assert.Equal("3", Field<Text>(daily, "_multiplierLabel").text);
        Assert.Equal("MATH COMBO", Field<Text>(lessons[2], "_titleLabel").text);
        Assert.True(Field<MonstarsLockIcon>(lessons[6], "_monstarsLockIcon").gameObject.activeSelf);
        Assert.False(Field<MonstarsLockIcon>(lessons[2], "_monstarsLockIcon").gameObject.activeSelf);
        Assert.False(Field<Image>(lessons[7], "_icon").enabled);
        Tap(Field<Button>(lessons[2], "_playButton"));
        Tap(Field<Button>(daily, "_playButton"));
        Assert.Equal("MathCombo", chosen);
        Assert.True(dailyChosen);

        PersistanceSystem.PersistData(PersistanceKey.CompletedDailyChallenge, DateTimeController.ServerTime.Date.ToShortDateString());
        menu.Setup(() => { }, puzzle => { }, model, new Dictionary<string, Sprite>(), new MonstarModel(0));
        Assert.False(Field<Button>(daily, "_playButton").gameObject.activeSelf);
        Assert.True(Field<LocaleText>(daily, "_complete").gameObject.activeSelf);
    }

    [Fact]
    public void HighScoresAreKeptPerPuzzleInTheSaveAcrossARestart()
    {
        GameHost.BootstrapBehindTheLicence();
        string config = Singleton<AssetBundleLibrary>.Instance.GetConfigText("puzzle-palace-puzzles");
        PuzzlesModel model = new PuzzlesModel(config);

        Assert.True(model.AddHighScore(4, 7));
        Assert.False(model.AddHighScore(4, 5));
        Assert.False(model.AddHighScore(2, 0));
        Assert.Equal("4-7,2-0", PersistanceSystem.GetValueFor(PersistanceKey.PUZZLE_PALACE_SCORES));

        GameHost.Restart();
        PersistanceSystem.Init();
        PersistanceSystem.LoadAllData();
        PuzzlesModel reloaded = new PuzzlesModel(config);
        Assert.Equal(7, reloaded.GetHighScore(4));
        Assert.Equal(0, reloaded.GetHighScore(3));
        Assert.Equal("MathCombo", PuzzlesModel.GetPuzzleName(4));
    }

    [Fact]
    public void ARoundOfTapsShowsEachQuestionInItsViewAndReportsTheAnswersChosen()
    {
        SceneManager.LoadScene("PuzzlePalace");
        PuzzleGameView game = Find<PuzzleGameView>();
        QuestionController questions = NewQuestionController();
        questions.GenerateDailyChallengeQuestions(new List<string>());
        int reported = -1, right = 0;
        game.Show(id => reported = id);

        bool previousRight = false;
        for (int i = 0; i < 12; i++)
        {
            PuzzleQuestion question = questions.GetNextQuestion(previousRight);
            game.DisplayNewQuestion(right, question);
            Assert.Equal(question.question, game._questionLabel.text);
            foreach (Component view in game.GetComponentsInChildren<IQuestionView>(true))
                Assert.Equal(view.GetType() == ViewFor(question.renderType), view.gameObject.activeSelf);

            int chosen = i % 3 == 2 ? (question.correctAnswer + 1) % 4 : question.correctAnswer;
            Button button = ButtonShowing(game, question, chosen);
            Tap(button);
            Assert.Equal(chosen, reported);
            Assert.False(button.interactable);
            previousRight = chosen == question.correctAnswer;
            right += previousRight ? 1 : 0;

            bool next = false;
            game.PlayResultAnimation(chosen, question.correctAnswer, () => next = true);
            Engine.Run(5);
            Assert.Equal(previousRight, game._correctGroup.activeSelf);
            Assert.Equal(previousRight ? game._correctButtonSprite : game._wrongButtonSprite, button.image.sprite);
            Assert.True(Engine.RunUntil(() => next, 40));
        }
        Assert.Equal(8, right);
        game.Hide();
        Assert.False(game.gameObject.activeSelf);
    }

    [Fact]
    public void QuestionViewsDrawTheQuestionsData()
    {
        SceneManager.LoadScene("PuzzlePalace");
        PuzzleGameView game = Find<PuzzleGameView>();
        game.Show(id => { });
        Dictionary<PuzzleRenderType, PuzzleQuestion> samples = new Dictionary<PuzzleRenderType, PuzzleQuestion>();
        foreach (KeyValuePair<PuzzleRenderType, string> sample in SampleData)
            samples[sample.Key] = Question(sample.Key, sample.Value, 1, 0);

        game.DisplayNewQuestion(0, samples[PuzzleRenderType.COLOURED_WORDS]);
        Text[] words = Field<Text[]>(Find<ColouredWordsQuestionView>(), "_wordLabels");
        Assert.Equal("GREEN", words[1].text);
        Assert.Equal(Color.yellow, words[1].color);
        Assert.False(words[3].gameObject.activeSelf);

        game.DisplayNewQuestion(0, samples[PuzzleRenderType.PATH_TO_CORNER]);
        Image[] arrows = Field<Image[]>(Find<PathToCornerView>(), "_cells");
        Assert.Equal(270f, arrows[2].rectTransform.localEulerAngles.z, 3);
        Assert.Equal(arrows[9].transform, Field<RectTransform>(Find<PathToCornerView>(), "_startMarker").parent);

        game.DisplayNewQuestion(0, samples[PuzzleRenderType.MATH_COMBO]);
        MathComboView combo = Find<MathComboView>();
        Assert.Equal("B", Field<Image[]>(combo, "_leftSymbols")[2].sprite.name);
        Assert.Equal("x", Field<Text[]>(combo, "_operatorLabels")[2].text);
        Assert.Equal("?", Field<Text[]>(combo, "_resultLabels")[2].text);
        Assert.False(Field<GameObject[]>(combo, "_rows")[3].activeSelf);

        game.DisplayNewQuestion(0, samples[PuzzleRenderType.COUNT_EYES]);
        Transform[] monsters = Field<Transform[]>(Find<CountEyesView>(), "_monsters");
        Assert.True(monsters[1].GetChild(0).gameObject.activeSelf);
        Assert.False(monsters[1].GetChild(1).gameObject.activeSelf);
        Assert.False(monsters[3].gameObject.activeSelf);

        game.DisplayNewQuestion(0, samples[PuzzleRenderType.ADJACENT_COLORS]);
        Image[] squares = Field<Image[]>(Find<AdjacentColorsView>(), "_cells");
        Assert.Equal(Color.yellow, squares[5].color);
        Assert.False(squares[3].enabled);

        game.DisplayNewQuestion(0, samples[PuzzleRenderType.HALLOWEEN]);
        Image[] things = Field<Image[]>(Find<HalloweenView>(), "_cells");
        Assert.Equal("bat", things[1].sprite.name);
        Assert.False(things[2].enabled);

        game.DisplayNewQuestion(0, samples[PuzzleRenderType.TEXT]);
        Assert.Equal("2, 4, 6, ?", Field<Text>(Find<TextPuzzleView>(), "_puzzleLabel").text);
        Assert.False(Find<HalloweenView>().gameObject.activeSelf);
    }

    [Fact]
    public void DifficultyRisesAfterEveryFiveRightAnswers()
    {
        QuestionController questions = new QuestionController();
        for (int i = 0; i < 39; i++)
            questions.AddQuestion("Sequences", Question(PuzzleRenderType.TEXT, "n" + i, i < 15 ? 1 : i < 27 ? 2 : 3, 0));
        questions.GenerateQuestions("Sequences");

        Assert.Equal(1, questions.GetNextQuestion(false).difficulty);
        for (int i = 0; i < 4; i++) Assert.Equal(1, questions.GetNextQuestion(true).difficulty);
        Assert.Equal(1, questions.GetNextQuestion(false).difficulty);
        Assert.Equal(2, questions.GetNextQuestion(true).difficulty);
        for (int i = 0; i < 4; i++) Assert.Equal(2, questions.GetNextQuestion(true).difficulty);
        Assert.Equal(3, questions.GetNextQuestion(true).difficulty);
        Assert.Equal(39, questions.GetQuestions().Count);
    }

    [Fact]
    public void LoadingViewFetchesTheRoundsPicturesThenOffersPlay()
    {
        GameHost.BootstrapBehindTheLicence();
        string files = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(files, "puzzlepalace", "Shapes"));
        File.WriteAllBytes(Path.Combine(files, "puzzlepalace", "Shapes", "circle.png"), new Texture2D(3, 2).EncodeToPNG());
        GameHost.Server.MinigameFolder = files;
        SceneManager.LoadScene("PuzzlePalace");
        PuzzlePalaceLoadingView loading = Find<PuzzlePalaceLoadingView>();
        QuestionController questions = new QuestionController();
        string[] images = { "circle.png", "gone.png", "internal:star", null, null, null, null };
        for (int i = 0; i < images.Length; i++)
        {
            PuzzleQuestion question = Question(PuzzleRenderType.IMAGE, null, i < 3 ? 1 : i < 5 ? 2 : 3, 0);
            question.hasImage = images[i] != null;
            question.fileName = images[i];
            question.puzzleType = "Shapes";
            questions.AddQuestion("Shapes", question);
        }
        questions.GenerateDailyChallengeQuestions(new List<string>());
        Dictionary<string, PuzzleQuestion> byImage = new Dictionary<string, PuzzleQuestion>();
        foreach (PuzzleQuestion question in questions.GetQuestions())
            if (question.hasImage) byImage[question.fileName] = question;
        bool ready = false;

        string log = GameHost.CaptureLog(() =>
        {
            loading.Load(questions, () => ready = true, "PuzzleMix");
            Button play = Field<Button>(loading, "_playButton");
            Assert.False(play.gameObject.activeSelf);
            Assert.True(Engine.RunUntil(() => play.gameObject.activeSelf, 400));
            Tap(play);
        });

        Assert.True(ready);
        Assert.Equal("PUZZLE MIX", Field<Text>(loading, "_titleLabel").text);
        Assert.Equal(3, byImage["circle.png"].sprite.texture.width);
        Assert.Equal(2, byImage["gone.png"].sprite.texture.width);
        Assert.Contains("Could not load the picture", log);
        Assert.NotNull(byImage["internal:star"].sprite);
        Texture2D downloaded = byImage["circle.png"].sprite.texture;
        questions.Dispose();
        Engine.Step();
        Assert.True(downloaded == null);
        Assert.Null(byImage["internal:star"].sprite);
    }

    [Fact]
    public void ResultsShowTheRoundAndOfferReplayOnlyForAPuzzle()
    {
        SceneManager.LoadScene("PuzzlePalace");
        PuzzleResultsView results = Find<PuzzleResultsView>();
        int menuTaps = 0;

        results.Show(5, 15, 9, true, false, () => menuTaps++, () => throw new InvalidOperationException("replay"));

        Assert.Equal("15", Field<Text>(results, "_roxLabel").text);
        Assert.Equal("9", Field<Text>(results, "_highScoreLabel").text);
        Assert.True(Field<GameObject>(results, "_newHighScoreGroup").activeSelf);
        Assert.False(Field<Button>(results, "_replayButton").gameObject.activeSelf);
        Tap(Field<Button>(results, "_menuButton"));
        results.Hide();
        Field<Button>(results, "_menuButton").onClick.Invoke();
        Assert.Equal(1, menuTaps);
    }

    // ---- questions

    private static readonly Dictionary<PuzzleRenderType, string> SampleData = new Dictionary<PuzzleRenderType, string>
    {
        { PuzzleRenderType.COLOURED_WORDS, "RED:blue,GREEN:yellow,BLUE:blue" },
        { PuzzleRenderType.PATH_TO_CORNER, "1,2;RRDL/URDD/LLUR/DRUL" },
        { PuzzleRenderType.MATH_COMBO, "A+A=6,A+B=9,BxA=?" },
        { PuzzleRenderType.COUNT_EYES, "3,1,4" },
        { PuzzleRenderType.ADJACENT_COLORS, "RGB/YRB/GGR" },
        { PuzzleRenderType.HALLOWEEN, "PB./GSP/..B" },
        { PuzzleRenderType.TEXT, "2, 4, 6, ?" },
        { PuzzleRenderType.IMAGE, null },
    };

    private static PuzzleQuestion Question(PuzzleRenderType type, string data, int difficulty, int correct)
    {
        string name = type + " " + data + " " + difficulty;
        return new PuzzleQuestion
        {
            difficulty = difficulty, question = "Which? " + name, data = data, renderType = type, correctAnswer = correct,
            answers = new[] { new PuzzleAnswer(name + " a", 0), new PuzzleAnswer(name + " b", 1), new PuzzleAnswer(name + " c", 2), new PuzzleAnswer(name + " d", 3) },
        };
    }

    // Seven questions of each kind, as the daily challenge takes them (3 easy, 2 medium, 2 hard)
    private static QuestionController NewQuestionController()
    {
        QuestionController questions = new QuestionController();
        foreach (KeyValuePair<PuzzleRenderType, string> sample in SampleData)
            for (int i = 0; i < 7; i++)
                questions.AddQuestion(sample.Key.ToString(), Question(sample.Key, sample.Value, i < 3 ? 1 : i < 5 ? 2 : 3, i % 4));
        return questions;
    }

    private static Type ViewFor(PuzzleRenderType type)
    {
        switch (type)
        {
            case PuzzleRenderType.COLOURED_WORDS: return typeof(ColouredWordsQuestionView);
            case PuzzleRenderType.PATH_TO_CORNER: return typeof(PathToCornerView);
            case PuzzleRenderType.MATH_COMBO: return typeof(MathComboView);
            case PuzzleRenderType.COUNT_EYES: return typeof(CountEyesView);
            case PuzzleRenderType.ADJACENT_COLORS: return typeof(AdjacentColorsView);
            case PuzzleRenderType.HALLOWEEN: return typeof(HalloweenView);
            case PuzzleRenderType.TEXT: return typeof(TextPuzzleView);
            default: return typeof(GenericQuestionView);
        }
    }

    private static Button ButtonShowing(PuzzleGameView game, PuzzleQuestion question, int answerId)
    {
        string text = Array.Find(question.answers, a => a.id == answerId).answer;
        return Array.Find(game._answerButtons, b => b.GetComponentInChildren<Text>().text == text);
    }

    // ---- the host's part: the PuzzlePalace scene's views

    private static void BuildScene()
    {
        GameObject canvas = Root("PuzzlePalace", true);
        canvas.AddComponent<Canvas>();

        GameObject menuObject = Child(canvas, "Menu");
        PuzzleMenuView menu = menuObject.AddComponent<PuzzleMenuView>();
        Set(menu, "_dailyChallengeButton", LessonButton(menuObject, "DailyChallenge"));
        Set(menu, "_puzzleMixButton", LessonButton(menuObject, "PuzzleMix"));
        LessonButtonView[] lessons = new LessonButtonView[8];
        for (int i = 0; i < lessons.Length; i++) lessons[i] = LessonButton(menuObject, "Lesson" + i);
        Set(menu, "_lessonButtons", lessons);

        GameObject gameObject = Child(canvas, "Game");
        PuzzleGameView game = gameObject.AddComponent<PuzzleGameView>();
        game._questionNumberLabel = Add<Text>(gameObject, "Number");
        game._questionLabel = Add<Text>(gameObject, "Question");
        game._answerButtons = new[] { NewButton(gameObject, "A"), NewButton(gameObject, "B"), NewButton(gameObject, "C"), NewButton(gameObject, "D") };
        game._timerImage = Add<Image>(gameObject, "Timer");
        game._resultImage = Add<Image>(gameObject, "Result");
        game._correctGroup = Child(gameObject, "Correct");
        game._wrongGroup = Child(gameObject, "Wrong");
        game._normalButtonSprite = Art("normal");
        game._correctButtonSprite = Art("correct");
        game._wrongButtonSprite = Art("wrong");
        Color[] colours = { Color.red, Color.blue, Color.green, Color.yellow, new Color(0.5f, 0f, 0.5f) };
        Set(game, "_colouredWordsQuestionView", View<ColouredWordsQuestionView>(gameObject, (view, go) =>
        {
            Set(view, "_wordLabels", Many(6, i => Add<Text>(go, "Word" + i)));
            Set(view, "_colourNames", new[] { "red", "blue", "green", "yellow", "purple" });
            Set(view, "_colours", colours);
        }));
        Set(game, "_pathToCornerQuestionView", View<PathToCornerView>(gameObject, (view, go) =>
        {
            Set(view, "_cells", Many(16, i => Add<Image>(go, "Arrow" + i)));
            Set(view, "_columns", 4);
            Set(view, "_startMarker", (RectTransform)Child(go, "Star").transform);
        }));
        Set(game, "_mathComboQuestionView", View<MathComboView>(gameObject, (view, go) =>
        {
            GameObject[] rows = Many(4, i => Child(go, "Sum" + i));
            Set(view, "_rows", rows);
            Set(view, "_leftSymbols", Many(4, i => Add<Image>(rows[i], "Left")));
            Set(view, "_operatorLabels", Many(4, i => Add<Text>(rows[i], "Operator")));
            Set(view, "_rightSymbols", Many(4, i => Add<Image>(rows[i], "Right")));
            Set(view, "_resultLabels", Many(4, i => Add<Text>(rows[i], "Result")));
            Set(view, "_symbolSprites", new[] { Art("A"), Art("B"), Art("C") });
        }));
        Set(game, "_countEyesQuestionView", View<CountEyesView>(gameObject, (view, go) =>
            Set(view, "_monsters", Many(4, i =>
            {
                GameObject monster = Child(go, "Monster" + i);
                for (int eye = 0; eye < 6; eye++) Child(monster, "Eye" + eye);
                return monster.transform;
            }))));
        Set(game, "_adjacentColorsQuestionView", View<AdjacentColorsView>(gameObject, (view, go) =>
        {
            Set(view, "_cells", Many(25, i => Add<Image>(go, "Square" + i)));
            Set(view, "_columns", 5);
            Set(view, "_colourKeys", "RBGY");
            Set(view, "_colours", colours);
        }));
        Set(game, "_genericQuestionView", View<GenericQuestionView>(gameObject, (view, go) => Set(view, "_questionImage", Add<Image>(go, "Picture"))));
        Set(game, "_textQuestionView", View<TextPuzzleView>(gameObject, (view, go) => Set(view, "_puzzleLabel", Add<Text>(go, "Puzzle"))));
        Set(game, "_halloweenView", View<HalloweenView>(gameObject, (view, go) =>
        {
            Set(view, "_cells", Many(25, i => Add<Image>(go, "Thing" + i)));
            Set(view, "_columns", 5);
            Set(view, "_thingKeys", "PBGS");
            Set(view, "_thingSprites", new[] { Art("pumpkin"), Art("bat"), Art("ghost"), Art("spider") });
        }));
        gameObject.SetActive(false);

        GameObject loadingObject = Child(canvas, "Loading");
        PuzzlePalaceLoadingView loading = loadingObject.AddComponent<PuzzlePalaceLoadingView>();
        Set(loading, "_titleLabel", Add<Text>(loadingObject, "Title"));
        Set(loading, "_progressBar", Add<Image>(loadingObject, "Progress"));
        Set(loading, "_playButton", NewButton(loadingObject, "Play"));
        loadingObject.SetActive(false);

        GameObject resultsObject = Child(canvas, "Results");
        PuzzleResultsView results = resultsObject.AddComponent<PuzzleResultsView>();
        Set(results, "_scoreLabel", Add<Text>(resultsObject, "Score"));
        Set(results, "_roxLabel", Add<Text>(resultsObject, "Rox"));
        Set(results, "_highScoreLabel", Add<Text>(resultsObject, "HighScore"));
        Set(results, "_newHighScoreGroup", Child(resultsObject, "NewHighScore"));
        Set(results, "_menuButton", NewButton(resultsObject, "Menu"));
        Set(results, "_replayButton", NewButton(resultsObject, "Replay"));
        resultsObject.SetActive(false);

        Activate(canvas);
    }

    private static LessonButtonView LessonButton(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        LessonButtonView button = go.AddComponent<LessonButtonView>();
        GameObject multiplier = Child(go, "Multiplier");
        GameObject padlock = Child(go, "Padlock");
        Set(padlock.AddComponent<MonstarsLockIcon>(), "_levelLabel", Add<TextMeshProUGUI>(padlock, "Level"));
        Set(button, "_icon", Add<Image>(go, "Icon"));
        Set(button, "_multiplierGroup", multiplier);
        Set(button, "_titleLabel", Add<Text>(go, "Title"));
        Set(button, "_multiplierLabel", Add<Text>(multiplier, "Label"));
        Set(button, "_playButton", NewButton(go, "Play"));
        Set(button, "_complete", Add<LocaleText>(go, "Complete"));
        Set(button, "_comeBack", Add<LocaleText>(go, "ComeBack"));
        Set(button, "_monstarsLockIcon", padlock.GetComponent<MonstarsLockIcon>());
        Set(button, "_newBadge", Add<Image>(go, "New"));
        Field<LocaleText>(button, "_complete").gameObject.SetActive(false);
        Field<LocaleText>(button, "_comeBack").gameObject.SetActive(false);
        return button;
    }

    private static Button NewButton(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        Image image = go.AddComponent<Image>();
        Add<Text>(go, "Label");
        return Set(go.AddComponent<Button>(), "m_TargetGraphic", image);
    }

    private static T View<T>(GameObject parent, Action<T, GameObject> setup) where T : Component
    {
        GameObject go = Child(parent, typeof(T).Name);
        T view = go.AddComponent<T>();
        setup(view, go);
        go.SetActive(false);
        return view;
    }

    private static T[] Many<T>(int count, Func<int, T> make)
    {
        T[] items = new T[count];
        for (int i = 0; i < count; i++) items[i] = make(i);
        return items;
    }

    private static Sprite Art(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    private static T Find<T>() where T : Component
    {
        return GameObject.Find("PuzzlePalace").GetComponentInChildren<T>(true);
    }

    private static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    private static void Tap(Button button)
    {
        button.OnPointerClick(null);
    }
}
